/*
 * Renders the insurance fee schedule page as a hand-built render tree with three parts: a table of
 * every provider's schedules, an optional item grid for one chosen schedule, and a dialog for
 * entering a schedule. OnInitializedAsync, each successful Save and each confirmed delete call
 * LoadData, which refills _providers and _schedules. The row buttons call ViewSchedule, which
 * fills _detail so the item grid appears under the table, or Delete, which asks for confirmation
 * first. The dialog inputs write straight into _dto and the two date fields, and Save copies the
 * dates into _dto before sending it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/insurance-fee-schedules")]
public class InsuranceFeeSchedules : ComponentBase
{
    /// <summary>
    /// SVG markup strings handed unchanged to MudBlazor components as Icon, StartIcon or EmptyIcon
    /// values.
    /// </summary>
    private const string TabIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M12,13V9c0-0.55-0.45-1-1-1H7V6h5V4H9.5V3h-2v1H6C5.45,4,5,4.45,5,5v4c0,0.55,0.45,1,1,1h4v2H5v2h2.5v1h2v-1H11 C11.55,14,12,13.55,12,13z\"/><polygon points=\"19.59,12.52 13.93,18.17 11.1,15.34 9.69,16.76 13.93,21 21,13.93\"/></g></g>";
    private const string EmptySchedulesIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M11,13V9c0-0.55-0.45-1-1-1H6V6h5V4H8.5V3h-2v1H5C4.45,4,4,4.45,4,5v4c0,0.55,0.45,1,1,1h4v2H4v2h2.5v1h2v-1H10 C10.55,14,11,13.55,11,13z\"/><polygon points=\"19.59,12.52 13.93,18.17 11.1,15.34 9.69,16.76 13.93,21 21,13.93\"/></g></g>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string ViewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4.5C7 4.5 2.73 7.61 1 12c1.73 4.39 6 7.5 11 7.5s9.27-3.11 11-7.5c-1.73-4.39-6-7.5-11-7.5zM12 17c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5zm0-8c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string EmptyItemsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h6v2h-6zm0 4h6v2h-6zm0 4h6v2h-6zM7 7h2v2H7zm0 4h2v2H7zm0 4h2v2H7zM20.1 3H3.9c-.5 0-.9.4-.9.9v16.2c0 .4.4.9.9.9h16.2c.4 0 .9-.5.9-.9V3.9c0-.5-.5-.9-.9-.9zM19 19H5V5h14v14z\"/>";

    /// <summary>
    /// Formats the three money columns of the item grid.
    /// </summary>
    [Inject] private CurrencyFormatter Money { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IInsuranceFeeScheduleService Service { get; set; } = default!;
    [Inject] private IInsuranceService InsuranceService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    /// <summary>
    /// The schedules table binds to this field. LoadData replaces it with a new list rather than
    /// changing it in place.
    /// </summary>
    private List<InsuranceFeeScheduleDto> _schedules = new();
    /// <summary>
    /// Used in two places: LoadData loops over it to query schedules, and the dialog builds its
    /// provider select options from it.
    /// </summary>
    private List<InsuranceProviderDto> _providers = new();
    /// <summary>
    /// Holds the dialog's provider, name and notes. The dates live in _effectiveDate and
    /// _expirationDate, and only Save copies them in.
    /// </summary>
    private InsuranceFeeScheduleCreateUpdateDto _dto = new();
    /// <summary>
    /// While this is null the item grid is hidden. ViewSchedule sets it.
    /// </summary>
    private InsuranceFeeScheduleDto? _detail;
    /// <summary>
    /// Nullable because the date picker can be cleared. Save then falls back to today.
    /// </summary>
    private DateTime? _effectiveDate = DateTime.Today;
    private DateTime? _expirationDate;
    /// <summary>
    /// Drives the dialog's Visible parameter. NewSchedule sets it, while Cancel, VisibleChanged and
    /// a successful Save clear it.
    /// </summary>
    private bool _showDialog;

    /// <summary>
    /// Wraps the whole page in ModuleGuard, which receives the module name and the page as child
    /// content. The dialog is emitted as a sibling of the tabs, so it is in the tree on every
    /// render and only _showDialog decides whether it shows. Sequence numbers are fixed literals
    /// tied to source positions so that Blazor's diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "InsuranceFeeSchedules");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(3);
            content.AddComponentParameter(4, "Title", (string)L["InsuranceFeeSchedules"]);
            content.CloseComponent();

            content.OpenComponent<MudTabs>(6);
            content.AddComponentParameter(7, "Elevation", 2);
            content.AddComponentParameter(8, "Rounded", true);
            content.AddComponentParameter(9, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(10, "TabPanelsClass", "pa-4");
            // The method group is converted to a RenderFragment, and this page has a single tab.
            content.AddAttribute(11, "ChildContent", (RenderFragment)BuildSchedulesTab);
            content.CloseComponent();

            BuildScheduleDialog(content);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits the one MudTabPanel, whose content comes from BuildSchedulesPanel.
    /// </summary>
    private void BuildSchedulesTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(12);
        tabs.AddComponentParameter(13, "Text", (string)L["InsuranceFeeSchedules"]);
        tabs.AddComponentParameter(14, "Icon", TabIcon);
        tabs.AddAttribute(15, "ChildContent", (RenderFragment)BuildSchedulesPanel);
        tabs.CloseComponent();
    }

    /// <summary>
    /// Emits the schedules DataTable with an Add button, header and row templates. The item grid
    /// follows it when a schedule has been viewed.
    /// </summary>
    private void BuildSchedulesPanel(RenderTreeBuilder panel)
    {
        panel.OpenComponent<DataTable<InsuranceFeeScheduleDto>>(16);
        // The list itself is passed. Because LoadData assigns a new list, the table receives a new
        // reference after each reload.
        panel.AddComponentParameter(17, "Items", (IEnumerable<InsuranceFeeScheduleDto>)_schedules);
        panel.AddComponentParameter(18, "ShowSearch", false);
        panel.AddComponentParameter(19, "CountLabel", (string)L["InsuranceFeeSchedules"]);
        panel.AddComponentParameter(20, "EmptyTitle", (string)L["NoDataAvailable"]);
        panel.AddComponentParameter(21, "EmptyIcon", EmptySchedulesIcon);
        panel.AddAttribute(22, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(23);
            toolbar.AddComponentParameter(24, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(25, "Color", Color.Primary);
            toolbar.AddComponentParameter(26, "StartIcon", AddIcon);
            // Creating the callback with this as receiver makes the page re-render after the
            // handler runs. That re-render is what lets setting _showDialog open the dialog.
            toolbar.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewSchedule));
            toolbar.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, (string)L["Add"])));
            toolbar.CloseComponent();
        }));
        panel.AddAttribute(30, "HeaderContent", (RenderFragment)(header =>
        {
            // AddHeaderCell uses three sequence numbers per call, so these calls step by four.
            AddHeaderCell(header, 31, L["InsuranceProvider"]);
            AddHeaderCell(header, 35, L["Name"]);
            AddHeaderCell(header, 39, L["EffectiveDate"]);
            AddHeaderCell(header, 43, L["ExpirationDate"]);
            AddHeaderCell(header, 47, L["Status"]);
            AddHeaderCell(header, 51, L["Actions"]);
        }));
        // The template maps a schedule to the fragment for its row. The lambdas capture schedule,
        // so each row's buttons act on their own item.
        panel.AddAttribute(54, "RowTemplate", (RenderFragment<InsuranceFeeScheduleDto>)(schedule => row =>
        {
            // A text AddCell spans sequence to sequence+3, so the calls step by five.
            AddCell(row, 55, L["InsuranceProvider"], schedule.InsuranceProviderName);
            AddCell(row, 60, L["Name"], schedule.Name);
            // ToString("d") uses the current culture's short date pattern, so the shown format
            // follows the user's culture.
            AddCell(row, 65, L["EffectiveDate"], schedule.EffectiveDate.ToString("d"));
            // When ExpirationDate is null, ?. yields null and the cell shows no text.
            AddCell(row, 70, L["ExpirationDate"], schedule.ExpirationDate?.ToString("d"));
            AddCell(row, 75, L["Status"], schedule.StatusName);
            // This cell uses the fragment overload. The buttons inside number from 83 in their own
            // fragment builder.
            AddCell(row, 80, L["Actions"], (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudIconButton>(83);
                actions.AddComponentParameter(84, "Icon", ViewIcon);
                actions.AddComponentParameter(85, "Size", Size.Small);
                actions.AddComponentParameter(86, "aria-label", L["View"]);
                // Only loads the item detail; it does not open the dialog.
                actions.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewSchedule(schedule.Id)));
                actions.CloseComponent();

                actions.OpenComponent<MudIconButton>(89);
                actions.AddComponentParameter(90, "Icon", DeleteIcon);
                actions.AddComponentParameter(91, "Color", Color.Error);
                actions.AddComponentParameter(92, "Size", Size.Small);
                actions.AddComponentParameter(93, "aria-label", L["Delete"]);
                // The whole DTO is passed because the confirmation shows its Name and the service
                // call needs its Id.
                actions.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(schedule)));
                actions.CloseComponent();
            }));
        }));
        panel.CloseComponent();

        // The item grid renders below the schedules table in the same tab panel, and only after a
        // View click has set _detail.
        if (_detail != null)
        {
            BuildDetail(panel, _detail);
        }
    }

    /// <summary>
    /// Renders a paper headed with the schedule name, " - " and the localized Items label, followed
    /// by a table of its fee items. detail.Items is passed directly, so the grid shows exactly the
    /// items GetByIdAsync returned.
    /// </summary>
    private void BuildDetail(RenderTreeBuilder panel, InsuranceFeeScheduleDto detail)
    {
        panel.OpenComponent<MudPaper>(95);
        panel.AddComponentParameter(96, "Class", "pa-4 mt-4");
        panel.AddComponentParameter(97, "Elevation", 2);
        panel.AddAttribute(98, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(99);
            paper.AddComponentParameter(100, "Typo", Typo.h6);
            paper.AddComponentParameter(101, "Class", "mb-2");
            paper.AddAttribute(102, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(103, detail.Name);
                title.AddContent(104, " - ");
                title.AddContent(105, (string)L["Items"]);
            }));
            paper.CloseComponent();

            paper.OpenComponent<DataTable<FeeScheduleItemDto>>(107);
            paper.AddComponentParameter(108, "Items", (IEnumerable<FeeScheduleItemDto>)detail.Items);
            paper.AddComponentParameter(109, "ShowSearch", false);
            paper.AddComponentParameter(110, "CountLabel", (string)L["Items"]);
            paper.AddComponentParameter(111, "EmptyTitle", (string)L["NoDataAvailable"]);
            paper.AddComponentParameter(112, "EmptyIcon", EmptyItemsIcon);
            paper.AddAttribute(113, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 114, L["ProcedureCode"]);
                AddHeaderCell(header, 118, L["Description"]);
                AddHeaderCell(header, 122, L["ContractedRate"]);
                AddHeaderCell(header, 126, L["MaxAllowed"]);
                AddHeaderCell(header, 130, L["Copay"]);
                AddHeaderCell(header, 134, L["Coverage"]);
                AddHeaderCell(header, 138, L["PreAuth"]);
            }));
            paper.AddAttribute(141, "RowTemplate", (RenderFragment<FeeScheduleItemDto>)(item => row =>
            {
                AddCell(row, 142, L["ProcedureCode"], item.ProcedureCode);
                AddCell(row, 147, L["Description"], item.ProcedureDescription);
                // Money.Format is applied to each of the three amount fields.
                AddCell(row, 152, L["ContractedRate"], Money.Format(item.ContractedRate));
                AddCell(row, 157, L["MaxAllowed"], Money.Format(item.MaxAllowedAmount));
                AddCell(row, 162, L["Copay"], Money.Format(item.CopayAmount));
                AddCell(row, 167, L["Coverage"], (RenderFragment)(coverage =>
                {
                    // The cast to object selects the object overload of AddContent. With "%"
                    // appended after it, a CoveragePercentage of 80 renders as 80%.
                    coverage.AddContent(170, (object)item.CoveragePercentage);
                    coverage.AddContent(171, "%");
                }));
                // An item needing pre-authorization shows a check mark; others show an empty cell.
                AddCell(row, 173, L["PreAuth"], item.RequiresPreAuth ? "✓" : "");
            }));
            paper.CloseComponent();
        }));
        panel.CloseComponent();
    }

    /// <summary>
    /// Two-way binding is done by hand here. Each input gets the current field as Value or Date,
    /// plus a ValueChanged or DateChanged callback that writes the new value back into _dto or the
    /// date fields.
    /// </summary>
    private void BuildScheduleDialog(RenderTreeBuilder content)
    {
        content.OpenComponent<MudDialog>(178);
        content.AddComponentParameter(179, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        content.AddComponentParameter(180, "Visible", _showDialog);
        // Keeps _showDialog in step when the dialog closes itself, so the next render does not
        // reopen it.
        content.AddComponentParameter(181, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDialog = value; }));
        content.AddAttribute(182, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(183);
            title.AddComponentParameter(184, "Typo", Typo.h6);
            title.AddAttribute(185, "ChildContent", (RenderFragment)(text => text.AddContent(186, (string)L["FeeSchedule"])));
            title.CloseComponent();
        }));
        content.AddAttribute(187, "DialogContent", (RenderFragment)(form =>
        {
            // The options come from _providers, and the chosen provider id goes into
            // _dto.InsuranceProviderId.
            form.OpenComponent<MudSelect<Guid>>(229);
            form.AddComponentParameter(230, "Variant", Variant.Outlined);
            form.AddComponentParameter(231, "Label", (string)L["InsuranceProvider"]);
            form.AddComponentParameter(232, "Margin", Margin.Dense);
            form.AddComponentParameter(233, "Value", _dto.InsuranceProviderId);
            form.AddComponentParameter(234, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { _dto.InsuranceProviderId = value; }));
            form.AddAttribute(235, "ChildContent", (RenderFragment)(items =>
            {
                // Every option uses sequence 236. Repeating a number inside a loop is the usual
                // Blazor pattern.
                foreach (var provider in _providers)
                {
                    items.OpenComponent<MudSelectItem<Guid>>(236);
                    items.AddComponentParameter(237, "Value", provider.Id);
                    items.AddAttribute(238, "ChildContent", (RenderFragment)(text => text.AddContent(239, provider.Name)));
                    items.CloseComponent();
                }
            }));
            form.CloseComponent();

            form.OpenComponent<MudTextField<string>>(188);
            form.AddComponentParameter(189, "Variant", Variant.Outlined);
            form.AddComponentParameter(190, "Label", (string)L["Name"]);
            form.AddComponentParameter(191, "Margin", Margin.Dense);
            form.AddComponentParameter(192, "Value", _dto.Name);
            form.AddComponentParameter(193, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _dto.Name = value; }));
            form.CloseComponent();

            // The date pickers bind to the separate nullable fields rather than to _dto.
            form.OpenComponent<MudDatePicker>(195);
            form.AddComponentParameter(196, "Variant", Variant.Outlined);
            form.AddComponentParameter(197, "Label", (string)L["EffectiveDate"]);
            form.AddComponentParameter(198, "Margin", Margin.Dense);
            form.AddComponentParameter(199, "Date", _effectiveDate);
            form.AddComponentParameter(200, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { _effectiveDate = value; }));
            form.CloseComponent();

            form.OpenComponent<MudDatePicker>(202);
            form.AddComponentParameter(203, "Variant", Variant.Outlined);
            form.AddComponentParameter(204, "Label", (string)L["ExpirationDate"]);
            form.AddComponentParameter(205, "Margin", Margin.Dense);
            form.AddComponentParameter(206, "Date", _expirationDate);
            form.AddComponentParameter(207, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { _expirationDate = value; }));
            form.CloseComponent();

            form.OpenComponent<MudTextField<string>>(209);
            form.AddComponentParameter(210, "Variant", Variant.Outlined);
            form.AddComponentParameter(211, "Label", (string)L["Notes"]);
            form.AddComponentParameter(212, "Lines", 2);
            form.AddComponentParameter(213, "Margin", Margin.Dense);
            form.AddComponentParameter(214, "Value", _dto.Notes);
            form.AddComponentParameter(215, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _dto.Notes = value; }));
            form.CloseComponent();
        }));
        content.AddAttribute(216, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(217);
            actions.AddComponentParameter(218, "Variant", Variant.Text);
            // Cancel only hides the dialog. Any edits stay in _dto until NewSchedule replaces it.
            actions.AddComponentParameter(219, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDialog = false; }));
            actions.AddAttribute(220, "ChildContent", (RenderFragment)(text => text.AddContent(221, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(223);
            actions.AddComponentParameter(224, "Variant", Variant.Filled);
            actions.AddComponentParameter(225, "Color", Color.Primary);
            actions.AddComponentParameter(226, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(227, "ChildContent", (RenderFragment)(text => text.AddContent(228, (string)L["Save"])));
            actions.CloseComponent();
        }));
        content.CloseComponent();
    }

    /// <summary>
    /// Emits a MudTh with the text inside a child fragment. It uses sequence, sequence+1 and
    /// sequence+2, so callers must leave at least three numbers between calls.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps plain text in a fragment and delegates to the fragment overload. The text is written
    /// at sequence+3 inside the fragment, so one call spans four numbers.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, string? text)
    {
        AddCell(builder, sequence, label, (RenderFragment)(cell => cell.AddContent(sequence + 3, text)));
    }

    /// <summary>
    /// Emits a MudTd whose content is the given fragment. DataLabel is set to the column label,
    /// which MudTd can show beside the value when the table is stacked on narrow screens.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment cellContent)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", label);
        builder.AddAttribute(sequence + 2, "ChildContent", cellContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once when this method first awaits. The page therefore first appears with
    /// empty lists and renders again once LoadData completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// The service lists schedules per insurance provider, so the schedules of every provider are
    /// gathered; the providers also fill the dialog's provider list.
    /// </summary>
    private async Task LoadData()
    {
        // Providers are fetched first because the schedule queries are made per provider id.
        _providers = await InsuranceService.GetProvidersAsync();
        var schedules = new List<InsuranceFeeScheduleDto>();
        foreach (var provider in _providers)
        {
            // Providers are queried one awaited call at a time. With three providers, this makes
            // four service calls in total.
            var result = await Service.GetByProviderAsync(provider.Id);
            // A result that is not Valid, or has a null Response, is skipped. One failing provider
            // therefore still leaves the other providers' schedules in the list.
            if (result.Valid && result.Response is not null)
                schedules.AddRange(result.Response);
        }
        // Assigned only after the loop, so the table never shows a partly filled list.
        _schedules = schedules;
    }

    /// <summary>
    /// Replaces _dto so the form starts blank. _effectiveDate and _expirationDate are not reset
    /// here, so the pickers keep their last values.
    /// </summary>
    private void NewSchedule()
    {
        _dto = new InsuranceFeeScheduleCreateUpdateDto();
        _showDialog = true;
    }

    /// <summary>
    /// On a Valid result, _detail becomes the response. Otherwise the previously shown detail
    /// stays.
    /// </summary>
    private async Task ViewSchedule(Guid id)
    {
        var result = await Service.GetByIdAsync(id);
        if (result.Valid)
        {
            _detail = result.Response;
        }
    }

    private async Task Save()
    {
        // The dates are copied in only at this point, and a cleared effective date is sent as
        // today.
        _dto.EffectiveDate = _effectiveDate ?? DateTime.Today;
        _dto.ExpirationDate = _expirationDate;
        
        var result = await Service.CreateOrUpdateAsync(_dto);
        // When the result is not Valid, the dialog stays open with the entered values so they can
        // be corrected.
        if (result.Valid)
        {
            _showDialog = false;
            await LoadData();
        }
    }

    private async Task Delete(InsuranceFeeScheduleDto schedule)
    {
        // Returns early when the user declines the confirmation, which shows the schedule's Name.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, schedule.Name)) return;

        // The delete result is not inspected; the list is reloaded either way.
        await Service.DeleteAsync(schedule.Id);
        await LoadData();
    }
}
