/*
 * A Blazor page that lists incident reports in a table and lets the user create, edit and delete
 * them through one dialog, all inside a module guard keyed on "IncidentReporting". The markup is
 * built by hand in BuildRenderTree. The table, row cells and dialog fields read the shared fields
 * _items, _loading, _dialogVisible and _form, and the button callbacks change those fields.
 * OnInitializedAsync runs LoadData once. Save and Delete call the incident service and reload the
 * list only when it reports success. OpenNew and OpenEdit each build a new _form before showing
 * the dialog, so the dialog edits that copy rather than the row shown in the table.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Administration;

[Authorize]
[Route("/incident-reports")]
public class IncidentReports : ComponentBase
{
    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IIncidentReportingService IncidentService { get; set; } = default!;

    /// <summary>
    /// Rows shown in the table. The list is empty until the first successful load and is replaced
    /// as a whole on each later success; a failed load leaves the previous rows in place.
    /// </summary>
    private List<IncidentReportDto> _items = [];
    /// <summary>
    /// Passed to the table as its Loading flag; LoadData sets it to true before the service call
    /// and back to false after it.
    /// </summary>
    private bool _loading = false;
    /// <summary>
    /// Dialog visibility. OpenNew and OpenEdit set it; Cancel, a successful Save, or the dialog's
    /// own VisibleChanged callback clear it.
    /// </summary>
    private bool _dialogVisible = false;
    /// <summary>
    /// Object the dialog fields bind to. A null Id means a new report and the dialog title reads
    /// ReportIncident; a set Id means an edit.
    /// </summary>
    private IncidentReportCreateUpdateDto _form = new();

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the diff can match frames between
    /// renders. Each nested RenderFragment gets its own builder, which is why numbering restarts
    /// inside each lambda.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "IncidentReporting");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<PageTitle>(3);
            page.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(5, L["IncidentReporting"].Value);
                title.AddContent(6, " - ValmeRex");
            }));
            page.CloseComponent();

            page.OpenComponent<PageHeader>(7);
            page.AddComponentParameter(8, "Title", L["IncidentReporting"].Value);
            page.CloseComponent();

            page.OpenComponent<DataTable<IncidentReportDto>>(9);
            // The same list instance is passed on every render. Because LoadData assigns a new
            // list, the table receives a new reference after each reload.
            page.AddComponentParameter(10, "Items", (IEnumerable<IncidentReportDto>)_items);
            page.AddComponentParameter(11, "Loading", _loading);
            page.AddComponentParameter(12, "ShowSearch", false);
            page.AddComponentParameter(13, "CountLabel", L["Incidents"].Value);
            page.AddComponentParameter(14, "EmptyTitle", L["NoDataAvailable"].Value);
            page.AddComponentParameter(15, "EmptyIcon", Icons.Material.Outlined.Warning);
            // The same button fragment fills the toolbar here and the empty-state action further
            // down, so both open a blank form through OpenNew.
            page.AddAttribute(16, "ToolbarActions", (RenderFragment)RenderReportButton);
            page.AddAttribute(17, "HeaderContent", (RenderFragment)(header =>
            {
                // The second argument is the column index. AddHeaderCell uses it as a region
                // sequence, so the cell's inner numbers can repeat across columns.
                AddHeaderCell(header, 0, L["IncidentNumber"].Value);
                AddHeaderCell(header, 1, L["Date"].Value);
                AddHeaderCell(header, 2, L["Title"].Value);
                AddHeaderCell(header, 3, L["IncidentType"].Value);
                AddHeaderCell(header, 4, L["Severity"].Value);
                AddHeaderCell(header, 5, L["Status"].Value);
                AddHeaderCell(header, 6, L["ReportedBy"].Value);
                AddHeaderCell(header, 7, L["Actions"].Value);
            }));
            // RowTemplate is a RenderFragment of the row type: context is the row's DTO and row is
            // the builder for that row's cells.
            page.AddAttribute(18, "RowTemplate", (RenderFragment<IncidentReportDto>)(context => row =>
            {
                AddDataCell(row, 0, L["IncidentNumber"].Value, cell => cell.AddContent(0, context.IncidentNumber));
                AddDataCell(row, 1, L["Date"].Value, cell => cell.AddContent(0, context.IncidentDate.ToString("d")));
                AddDataCell(row, 2, L["Title"].Value, cell => cell.AddContent(0, context.Title));
                // The row's incident type text doubles as a localization key, the same as
                // SeverityName and StatusName in the cells below.
                AddDataCell(row, 3, L["IncidentType"].Value, cell => cell.AddContent(0, L[context.IncidentType.ToString()].Value));
                AddDataCell(row, 4, L["Severity"].Value, cell =>
                {
                    cell.OpenComponent<StatusPill>(0);
                    // The severity enum picks the pill's colour tone, while the localized
                    // SeverityName supplies its text.
                    cell.AddComponentParameter(1, "Tone", GetSeverityTone(context.Severity));
                    cell.AddComponentParameter(2, "Label", L[context.SeverityName].Value);
                    cell.CloseComponent();
                });
                AddDataCell(row, 5, L["Status"].Value, cell => cell.AddContent(0, L[context.StatusName].Value));
                AddDataCell(row, 6, L["ReportedBy"].Value, cell => cell.AddContent(0, context.ReportedBy));
                AddDataCell(row, 7, L["Actions"].Value, cell =>
                {
                    cell.OpenComponent<MudIconButton>(0);
                    cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
                    cell.AddComponentParameter(2, "Size", Size.Small);
                    // The lambda captures this row's context, so each Edit button opens the dialog
                    // with its own row's values.
                    cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(context)));
                    cell.AddComponentParameter(4, "aria-label", L["Edit"]);
                    cell.AddComponentParameter(5, "title", L["Edit"]);
                    cell.CloseComponent();

                    cell.OpenComponent<MudIconButton>(6);
                    cell.AddComponentParameter(7, "Icon", Icons.Material.Filled.Delete);
                    cell.AddComponentParameter(8, "Size", Size.Small);
                    cell.AddComponentParameter(9, "Color", Color.Error);
                    // Only the row Id is passed. Delete looks up the incident number again in
                    // _items for the confirmation text.
                    cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                    cell.AddComponentParameter(11, "aria-label", L["Delete"]);
                    cell.AddComponentParameter(12, "title", L["Delete"]);
                    cell.CloseComponent();
                });
            }));
            page.AddAttribute(19, "EmptyAction", (RenderFragment)RenderReportButton);
            page.CloseComponent();

            page.OpenComponent<MudDialog>(20);
            page.AddComponentParameter(21, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            page.AddComponentParameter(22, "Visible", _dialogVisible);
            // Keeps _dialogVisible in step when the dialog closes itself rather than through the
            // Cancel or Save buttons.
            page.AddComponentParameter(23, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _dialogVisible = value));
            page.AddAttribute(24, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddComponentParameter(1, "Typo", Typo.h6);
                title.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(0, _form.Id.HasValue ? L["Edit"].Value : L["ReportIncident"].Value)));
                title.CloseComponent();
            }));
            page.AddAttribute(25, "DialogContent", (RenderFragment)(content =>
            {
                AddTextField(content, 0, L["Title"].Value, _form.Title, value => _form.Title = value);
                AddTextField(content, 1, L["Description"].Value, _form.Description, value => _form.Description = value, 3);

                content.OpenComponent<MudDatePicker>(2);
                content.AddComponentParameter(3, "Variant", Variant.Outlined);
                content.AddComponentParameter(4, "Date", (DateTime?)_form.IncidentDate);
                // Clearing the picker sets the date to today, so the form never holds a missing
                // incident date.
                content.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, date => _form.IncidentDate = date ?? DateTime.Today));
                content.AddComponentParameter(6, "Label", L["Date"].Value);
                content.CloseComponent();

                // Each enum select lists every member of the field's enum type, taken from the
                // current form value's type.
                AddEnumSelect(content, 7, L["IncidentType"].Value, _form.IncidentType, value => _form.IncidentType = value);
                AddEnumSelect(content, 8, L["Severity"].Value, _form.Severity, value => _form.Severity = value);
                AddEnumSelect(content, 9, L["Status"].Value, _form.Status, value => _form.Status = value);

                AddTextField(content, 10, L["ReportedBy"].Value, _form.ReportedBy, value => _form.ReportedBy = value);
                AddTextField(content, 11, L["Location"].Value, _form.Location, value => _form.Location = value);
                AddTextField(content, 12, L["CorrectiveActions"].Value, _form.CorrectiveActions, value => _form.CorrectiveActions = value, 2);
            }));
            page.AddAttribute(26, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(0);
                actions.AddComponentParameter(1, "Variant", Variant.Text);
                // Cancel only hides the dialog and leaves _form unchanged; the next OpenNew or
                // OpenEdit replaces it.
                actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogVisible = false));
                actions.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(4);
                actions.AddComponentParameter(5, "Variant", Variant.Filled);
                actions.AddComponentParameter(6, "Color", Color.Primary);
                actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
                actions.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the primary ReportIncident button. Both the toolbar and the empty-table action use
    /// it.
    /// </summary>
    private void RenderReportButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["ReportIncident"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps the header cell in a region at the given sequence so its internal sequence numbers
    /// start again at 0 for each column.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same region pattern as AddHeaderCell. The column label is also passed as the cell's
    /// DataLabel, and the caller's fragment becomes the cell body.
    /// </summary>
    private static void AddDataCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders an outlined, dense text field bound to one form property. Lines is set only when a
    /// count is passed (Description uses 3, CorrectiveActions 2); otherwise the component's default
    /// applies.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string> setValue, int? lines = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        if (lines.HasValue)
        {
            builder.AddComponentParameter(4, "Lines", lines.Value);
        }
        builder.AddComponentParameter(5, "Value", value);
        // Using this as the receiver makes the page re-render after the setter has updated _form.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic select for any enum field. It builds one item per enum member and labels each by
    /// localizing the member's name.
    /// </summary>
    private void AddEnumSelect<TEnum>(RenderTreeBuilder builder, int sequence, string label, TEnum value, Action<TEnum> setValue)
        where TEnum : struct, Enum
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<TEnum>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var option in Enum.GetValues<TEnum>())
            {
                items.OpenComponent<MudSelectItem<TEnum>>(0);
                items.AddComponentParameter(1, "Value", option);
                items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[option.ToString()].Value)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Critical maps to Danger and High to Warning; any other severity falls through to Neutral.
    /// </summary>
    private static StatusTone GetSeverityTone(IncidentSeverity severity) => severity switch
    {
        IncidentSeverity.Critical => StatusTone.Danger,
        IncidentSeverity.High => StatusTone.Warning,
        _ => StatusTone.Neutral
    };

    /// <summary>
    /// Loads the table once when the page first initializes. Later reloads come only from Save and
    /// Delete.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// Raises the loading flag, fetches all reports and replaces _items only when the result is
    /// valid. An invalid result shows no message and keeps the old rows.
    /// </summary>
    private async Task LoadData()
    {
        _loading = true;
        var result = await IncidentService.GetAllAsync();
        if (result.Valid)
        {
            _items = result.Response.ToList();
        }
        _loading = false;
    }

    /// <summary>
    /// A new form with only the date preset to today. Every other field keeps the DTO's defaults,
    /// and Id stays null, so Save creates a new report.
    /// </summary>
    private void OpenNew()
    {
        _form = new IncidentReportCreateUpdateDto { IncidentDate = DateTime.Today };
        _dialogVisible = true;
    }

    /// <summary>
    /// Copies the row into a new form DTO field by field. The row's incident type string is parsed
    /// back into the enum, and any text that does not parse becomes IncidentType.Other.
    /// </summary>
    private void OpenEdit(IncidentReportDto d)
    {
        _form = new IncidentReportCreateUpdateDto
        {
            Id = d.Id,
            IncidentNumber = d.IncidentNumber,
            Title = d.Title,
            IncidentType = Enum.TryParse<ValmeRex.Data.Models.IncidentType>(d.IncidentType, out var type) ? type : Data.Models.IncidentType.Other,
            Description = d.Description,
            IncidentDate = d.IncidentDate,
            Severity = d.Severity,
            Status = d.Status,
            ReportedBy = d.ReportedBy,
            Location = d.Location,
            CorrectiveActions = d.CorrectiveActions
        };
        _dialogVisible = true;
    }

    /// <summary>
    /// Sends _form to the service, which creates or updates it. On success the page shows a toast,
    /// closes the dialog and reloads the table; on failure it shows the service's error and leaves
    /// the dialog open with the entered values.
    /// </summary>
    private async Task Save()
    {
        var result = await IncidentService.CreateOrUpdateAsync(_form);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _dialogVisible = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation first, passing the incident number of the matching row, or null if the
    /// Id is no longer in _items. A declined confirmation returns before the service is called.
    /// </summary>
    private async Task Delete(Guid id)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.IncidentNumber))
        {
            return;
        }

        var result = await IncidentService.DeleteAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // Reloads the list only after a successful delete; a failed delete keeps the current
            // rows and shows the service's error instead.
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
