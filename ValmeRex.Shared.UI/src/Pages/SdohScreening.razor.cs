/*
 * A Blazor page, built by hand with RenderTreeBuilder, that lists social-needs screening records
 * for one chosen patient and lets the user add, edit and delete them in a dialog. Rendering starts
 * in BuildRenderTree, which wraps RenderPage in ModuleGuard; RenderPage then composes the table,
 * the patient filter, the toolbar, the header and rows, and the dialog from the other Render
 * methods. Picking a patient runs LoadData, which fills _items. OpenNew or OpenEdit loads _form
 * and shows the dialog. Save and Delete call the screening service and then reload the list. All
 * of these share the five private fields, and the next render reflects whatever they hold.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// The page answers on both routes, and the Authorize attribute makes the router require an
/// authenticated user for either one.
/// </summary>
[Authorize]
[Route("/sdoh-screening")]
[Route("/sdoh")]
public class SdohScreening : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Inner SVG markup for the icons, passed unchanged as the icon parameters of the table,
    /// buttons and icon buttons.
    /// </summary>
    private const string EmptyIconSvg = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M10.5,13H8v-3h2.5V7.5h3V10H16v3h-2.5v2.5h-3V13z M12,2L4,5v6.09c0,5.05,3.41,9.76,8,10.91c4.59-1.15,8-5.86,8-10.91V5L12,2 z M18,11.09c0,4-2.55,7.7-6,8.83c-3.45-1.13-6-4.82-6-8.83v-4.7l6-2.25l6,2.25V11.09z\"/>";
    private const string AddIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIconSvg = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// These are filled by dependency injection before the component first renders, so the null!
    /// initializers are never read.
    /// </summary>
    [Microsoft.AspNetCore.Components.Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private IDialogService DialogService { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private IPatientService PatientService { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private ISdohScreeningService SdohService { get; set; } = null!;

    /// <summary>
    /// Null until a patient is picked in the autocomplete. It gates the Add button and is the
    /// patient that LoadData fetches for.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// LoadData replaces this list wholesale, and it is cleared when the selection is removed.
    /// </summary>
    private List<SdohScreeningDto> _items = new();
    /// <summary>
    /// Edit buffer for the dialog. An Id with a value means an existing screening is being edited,
    /// and no Id means a new one.
    /// </summary>
    private SdohScreeningCreateUpdateDto _form = new();
    private bool _loading;
    /// <summary>
    /// Bound two-way to MudDialog's Visible, so a close from inside the dialog also resets it.
    /// </summary>
    private bool _dialogVisible;

    /// <summary>
    /// Sequence numbers must stay fixed for each source position so Blazor's diff can match frames.
    /// The gaps between numbers in this file leave room for the numbers used inside each nested
    /// fragment. For example, Filters takes 18 and RenderFilters uses 19 to 27, so the next
    /// attribute starts at 28.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "SdohScreening");
        // The whole page is passed as ModuleGuard's child content, so none of it is emitted except
        // through that component.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(5, (string)L["SdohScreening"]);
            title.AddContent(6, " - ValmeRex");
        }));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(8);
        builder.AddComponentParameter(9, "Title", (string)L["SdohScreening"]);
        builder.CloseComponent();

        builder.OpenComponent<DataTable<SdohScreeningDto>>(11);
        builder.AddComponentParameter(12, "Items", (IEnumerable<SdohScreeningDto>)_items);
        builder.AddComponentParameter(13, "Loading", _loading);
        builder.AddComponentParameter(14, "ShowSearch", false);
        builder.AddComponentParameter(15, "CountLabel", (string)L["Screenings"]);
        builder.AddComponentParameter(16, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(17, "EmptyIcon", EmptyIconSvg);
        builder.AddAttribute(18, "Filters", (RenderFragment)RenderFilters);
        builder.AddAttribute(28, "ToolbarActions", (RenderFragment)RenderToolbarActions);
        builder.AddAttribute(36, "HeaderContent", (RenderFragment)RenderHeader);
        // The row template receives each SdohScreeningDto and returns a fragment that hands the
        // row builder and the item to RenderRow.
        builder.AddAttribute(56, "RowTemplate", (RenderFragment<SdohScreeningDto>)(item => row => RenderRow(row, item)));
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(97);
        builder.AddComponentParameter(98, "Options", new DialogOptions { MaxWidth = MudBlazor.MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(99, "Visible", _dialogVisible);
        // Without this callback, closing the dialog from inside MudDialog would leave
        // _dialogVisible true, and the next render would show the dialog again.
        builder.AddComponentParameter(100, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _dialogVisible = value; }));
        builder.AddAttribute(101, "TitleContent", (RenderFragment)RenderDialogTitle);
        builder.AddAttribute(108, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(159, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<PatientDto>>(19);
        builder.AddComponentParameter(20, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(21, "Label", (string)L["SearchPatient"]);
        builder.AddComponentParameter(22, "Value", _selectedPatient);
        builder.AddComponentParameter(23, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        builder.AddComponentParameter(24, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
        builder.AddComponentParameter(25, "Dense", true);
        builder.AddComponentParameter(26, "ResetValueOnEmptyText", true);
        // Selection changes are routed through OnPatientSelected, so choosing a patient also
        // triggers the load.
        builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, new Func<PatientDto, Task>(OnPatientSelected)));
        builder.CloseComponent();
    }

    private void RenderToolbarActions(RenderTreeBuilder builder)
    {
        // The Add button exists only while a patient is selected, because OpenNew dereferences
        // _selectedPatient without a null check.
        if (_selectedPatient is null) return;

        builder.OpenComponent<MudButton>(29);
        builder.AddComponentParameter(30, "Variant", MudBlazor.Variant.Filled);
        builder.AddComponentParameter(31, "Color", MudBlazor.Color.Primary);
        builder.AddComponentParameter(32, "StartIcon", AddIconSvg);
        builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OpenNew)));
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, (string)L["Add"])));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Each call uses three sequence numbers, so the starts are spaced four apart. For example,
        // 37 covers 37, 38 and 39, and the next call begins at 41.
        AddHeaderCell(builder, 37, "Date");
        AddHeaderCell(builder, 41, "Domain");
        AddHeaderCell(builder, 45, "RiskLevel");
        AddHeaderCell(builder, 49, "Resolved");
        AddHeaderCell(builder, 53, "Actions");
    }

    /// <summary>
    /// The key serves as both the column's identity and its localizer lookup. The header text is
    /// L[key], and sequence, sequence + 1 and sequence + 2 are used for the cell, its content
    /// attribute and the text.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, (string)L[key])));
        builder.CloseComponent();
    }

    private void RenderRow(RenderTreeBuilder builder, SdohScreeningDto item)
    {
        builder.OpenComponent<MudTd>(57);
        builder.AddComponentParameter(58, "DataLabel", (string)L["Date"]);
        // The "d" format is the short date pattern of the current culture.
        builder.AddAttribute(59, "ChildContent", (RenderFragment)(cell => cell.AddContent(60, item.ScreeningDate.ToString("d"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(62);
        builder.AddComponentParameter(63, "DataLabel", (string)L["Domain"]);
        builder.AddAttribute(64, "ChildContent", (RenderFragment)(cell => cell.AddContent(65, item.DomainName)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(67);
        builder.AddComponentParameter(68, "DataLabel", (string)L["RiskLevel"]);
        builder.AddAttribute(69, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<StatusPill>(70);
            // The pill's color comes from GetRiskTone, and its text comes from the DTO's
            // RiskLevelName rather than the localizer.
            cell.AddComponentParameter(71, "Tone", GetRiskTone(item.RiskLevel));
            cell.AddComponentParameter(72, "Label", item.RiskLevelName);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(74);
        builder.AddComponentParameter(75, "DataLabel", (string)L["Resolved"]);
        builder.AddAttribute(76, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudCheckBox<bool>>(77);
            cell.AddComponentParameter(78, "Value", item.IsResolved);
            // The checkbox is display only. IsResolved changes only through the edit dialog and
            // Save.
            cell.AddComponentParameter(79, "ReadOnly", true);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(81);
        builder.AddComponentParameter(82, "DataLabel", (string)L["Actions"]);
        builder.AddAttribute(83, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(84);
            cell.AddComponentParameter(85, "Icon", EditIconSvg);
            cell.AddComponentParameter(86, "Size", MudBlazor.Size.Small);
            // Each lambda captures its own row's item, so Edit and Delete act on the row they were
            // rendered in.
            cell.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => OpenEdit(item))));
            cell.AddComponentParameter(88, "aria-label", (string)L["Edit"]);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(90);
            cell.AddComponentParameter(91, "Icon", DeleteIconSvg);
            cell.AddComponentParameter(92, "Size", MudBlazor.Size.Small);
            cell.AddComponentParameter(93, "Color", MudBlazor.Color.Error);
            cell.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(item.Id))));
            cell.AddComponentParameter(95, "aria-label", (string)L["Delete"]);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(102);
        builder.AddComponentParameter(103, "Typo", MudBlazor.Typo.h6);
        builder.AddAttribute(104, "ChildContent", (RenderFragment)(title =>
        {
            // OpenEdit copies the record's Id into the form and OpenNew leaves it unset, so the
            // title reads Edit for an existing screening and AddNew for a new one.
            title.AddContent(105, _form.Id.HasValue ? (string)L["Edit"] : (string)L["AddNew"]);
            title.AddContent(106, " ");
            title.AddContent(107, (string)L["Screening"]);
        }));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(109);
        builder.AddComponentParameter(110, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(111, "Date", (DateTime?)_form.ScreeningDate);
        // Clearing the picker sends null, which is replaced by today's date, so the form never
        // holds an empty date.
        builder.AddComponentParameter(112, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? d) => { _form.ScreeningDate = d ?? DateTime.Today; }));
        builder.AddComponentParameter(113, "Label", (string)L["Date"]);
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<Data.Models.SdohDomain>>(115);
        builder.AddComponentParameter(116, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(117, "Label", (string)L["Domain"]);
        builder.AddComponentParameter(118, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(119, "Value", _form.Domain);
        builder.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<Data.Models.SdohDomain>(this, (Data.Models.SdohDomain value) => { _form.Domain = value; }));
        builder.AddAttribute(121, "ChildContent", (RenderFragment)(options =>
        {
            // One option is made per enum member, labelled by the localizer with the member's name
            // as the key. Reusing sequence 122 on each pass is allowed because every pass comes
            // from the same source position.
            foreach (var v in Enum.GetValues<Data.Models.SdohDomain>())
            {
                options.OpenComponent<MudSelectItem<Data.Models.SdohDomain>>(122);
                options.AddComponentParameter(123, "Value", v);
                options.AddAttribute(124, "ChildContent", (RenderFragment)(text => text.AddContent(125, (string)L[v.ToString()])));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<Data.Models.SdohRiskLevel>>(127);
        builder.AddComponentParameter(128, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(129, "Label", (string)L["RiskLevel"]);
        builder.AddComponentParameter(130, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(131, "Value", _form.RiskLevel);
        builder.AddComponentParameter(132, "ValueChanged", EventCallback.Factory.Create<Data.Models.SdohRiskLevel>(this, (Data.Models.SdohRiskLevel value) => { _form.RiskLevel = value; }));
        builder.AddAttribute(133, "ChildContent", (RenderFragment)(options =>
        {
            // The same pattern as the domain list: every risk level becomes an option whose label
            // is L[member name].
            foreach (var v in Enum.GetValues<Data.Models.SdohRiskLevel>())
            {
                options.OpenComponent<MudSelectItem<Data.Models.SdohRiskLevel>>(134);
                options.AddComponentParameter(135, "Value", v);
                options.AddAttribute(136, "ChildContent", (RenderFragment)(text => text.AddContent(137, (string)L[v.ToString()])));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(139);
        builder.AddComponentParameter(140, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(141, "Label", (string)L["Response"]);
        builder.AddComponentParameter(142, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(143, "Lines", 2);
        builder.AddComponentParameter(144, "Value", _form.Response);
        builder.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _form.Response = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(147);
        builder.AddComponentParameter(148, "Variant", MudBlazor.Variant.Outlined);
        builder.AddComponentParameter(149, "Label", (string)L["InterventionNotes"]);
        builder.AddComponentParameter(150, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(151, "Lines", 2);
        builder.AddComponentParameter(152, "Value", _form.InterventionNotes);
        builder.AddComponentParameter(153, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _form.InterventionNotes = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(155);
        builder.AddComponentParameter(156, "Label", (string)L["Resolved"]);
        builder.AddComponentParameter(157, "Value", _form.IsResolved);
        builder.AddComponentParameter(158, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _form.IsResolved = value; }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(160);
        builder.AddComponentParameter(161, "Variant", MudBlazor.Variant.Text);
        // Cancel only hides the dialog. Because OpenNew and OpenEdit build a new _form each time,
        // unsaved edits are simply dropped on the next open.
        builder.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => { _dialogVisible = false; })));
        builder.AddAttribute(163, "ChildContent", (RenderFragment)(content => content.AddContent(164, (string)L["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(166);
        builder.AddComponentParameter(167, "Variant", MudBlazor.Variant.Filled);
        builder.AddComponentParameter(168, "Color", MudBlazor.Color.Primary);
        builder.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Save)));
        builder.AddAttribute(170, "ChildContent", (RenderFragment)(content => content.AddContent(171, (string)L["Save"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// A null search text is sent as an empty string. An invalid service response yields an empty
    /// result, so the autocomplete shows no matches instead of throwing.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string? value, CancellationToken ct)
    {
        var response = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return !response.Valid ? Array.Empty<PatientDto>() : response.Response!;
    }

    /// <summary>
    /// With ResetValueOnEmptyText set, emptying the text can deliver null here. Null clears the
    /// list without calling the service.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
        if (patient is not null)
        {
            await LoadData();
        }
        else
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// This must be called only while a patient is selected, because the null-forgiving read below
    /// would otherwise throw.
    /// </summary>
    private async Task LoadData()
    {
        _loading = true;
        // The patient is captured before the await so the reference check afterwards can spot a
        // change of selection. For example, if A is picked and then B before A's response arrives,
        // A's result is dropped, and B's load sets the list and clears the flag.
        var patient = _selectedPatient!;
        var response = await SdohService.GetByPatientAsync(patient.Id);
        if (!ReferenceEquals(patient, _selectedPatient))
        {
            // The selection changed while loading, so this response is discarded. A newer load
            // clears the flag itself; with no patient selected it is cleared here.
            if (_selectedPatient is null) _loading = false;
            return;
        }
        if (response.Valid)
        {
            // ToList produces a new list instance, and the table receives that new reference on
            // the next render.
            _items = response.Response!.ToList();
        }
        _loading = false;
    }

    /// <summary>
    /// High maps to Danger, Moderate to Warning and Low to Info. Any other value, including any
    /// further enum member, falls to Success.
    /// </summary>
    private static StatusTone GetRiskTone(Data.Models.SdohRiskLevel level) => level switch
    {
        Data.Models.SdohRiskLevel.High => StatusTone.Danger,
        Data.Models.SdohRiskLevel.Moderate => StatusTone.Warning,
        Data.Models.SdohRiskLevel.Low => StatusTone.Info,
        _ => StatusTone.Success
    };

    /// <summary>
    /// The new form belongs to the selected patient and is dated today. With no Id set, the dialog
    /// title reads AddNew.
    /// </summary>
    private void OpenNew()
    {
        _form = new SdohScreeningCreateUpdateDto
        {
            PatientId = _selectedPatient!.Id,
            ScreeningDate = DateTime.Today
        };
        _dialogVisible = true;
    }

    /// <summary>
    /// The fields are copied into a new DTO, so dialog edits never touch the row's SdohScreeningDto
    /// until Save reloads the list from the service.
    /// </summary>
    private void OpenEdit(SdohScreeningDto d)
    {
        _form = new SdohScreeningCreateUpdateDto
        {
            Id = d.Id,
            PatientId = d.PatientId,
            ScreeningDate = d.ScreeningDate,
            Domain = d.Domain,
            RiskLevel = d.RiskLevel,
            Response = d.Response,
            InterventionNotes = d.InterventionNotes,
            IsResolved = d.IsResolved
        };
        _dialogVisible = true;
    }

    /// <summary>
    /// The same service call handles both new and existing screenings. On success the dialog closes
    /// and the list reloads for the selected patient. On failure the dialog stays open with the
    /// form intact and the error message is shown.
    /// </summary>
    private async Task Save()
    {
        var r = await SdohService.CreateOrUpdateAsync(_form);
        if (r.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], MudBlazor.Severity.Success);
            _dialogVisible = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(r.GetErrorMessage(), MudBlazor.Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // If the user declines the confirmation, nothing is sent to the service.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L)) return;

        var r = await SdohService.DeleteAsync(id);
        if (r.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], MudBlazor.Severity.Success);
            // The list is reloaded from the service rather than having the row removed locally, so
            // the table shows exactly what the server returns.
            await LoadData();
        }
        else
        {
            Snackbar.Add(r.GetErrorMessage(), MudBlazor.Severity.Error);
        }
    }
}
