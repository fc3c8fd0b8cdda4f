/*
 * Renders a page listing one patient's procedure log entries, with a dialog for adding and editing
 * them and a button for deleting them. The render tree is built by hand in BuildRenderTree and
 * wrapped in a ModuleGuard for the "ProcedureLog" module. Picking a patient in the autocomplete
 * calls LoadData, which fills _items from IProcedureLogService. The Add and Edit buttons fill
 * _form and show the dialog; Save and Delete call the service, report through the snackbar and
 * reload the list. These members share _selectedPatient, _items, _form, _loading and
 * _dialogVisible, and OpenNew and LoadData rely on a patient having been selected first.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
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

[Authorize]
[Route("/procedure-log")]
public class ProcedureLog : ComponentBase
{
    /// <summary>
    /// Markup strings passed to the Icon and StartIcon parameters of the buttons below; EmptyIcon
    /// goes to the table's empty state.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string EmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M20,20H4V8h16V20z\"/><polygon points=\"13,10 11,10 11,13 8,13 8,15 11,15 11,18 13,18 13,15 16,15 16,13 13,13\"/></g></g>";

    /// <summary>
    /// Order must match the six cells written by RenderRow, or headers and columns will not line
    /// up; each key is also looked up in the localizer for the header text.
    /// </summary>
    private static readonly string[] HeaderKeys = ["ProcedureName", "Date", "PerformedBy", "Outcome", "Duration", "Actions"];

    /// <summary>
    /// Results of L[...] are cast to string throughout because MudBlazor parameters here expect
    /// plain strings.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IProcedureLogService ProcedureLogService { get; set; } = default!;

    /// <summary>
    /// Stays null until a patient is chosen in the autocomplete; OpenNew and LoadData read its Id
    /// with the null-forgiving operator.
    /// </summary>
    private PatientDto? _selectedPatient;
    private List<ProcedureLogDto> _items = [];
    /// <summary>
    /// Holds what the dialog fields edit and what Save sends; OpenNew and OpenEdit replace it each
    /// time the dialog opens, and a null Id marks a new entry.
    /// </summary>
    private ProcedureLogCreateUpdateDto _form = new();
    private bool _loading;
    private bool _dialogVisible;

    /// <summary>
    /// The whole page is passed as ChildContent to ModuleGuard, so that component decides whether
    /// RenderPage's output appears.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "ProcedureLog");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are fixed literals for each call site, as Blazor's render-tree diffing
    /// expects; they run 0 to 22 across the title, header, table and dialog.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, $"{L["ProcedureLog"]} - ValmeRex")));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(2);
        builder.AddComponentParameter(3, "Title", (string)L["ProcedureLog"]);
        builder.CloseComponent();

        // RenderAddButton fills both ToolbarActions and EmptyAction, so the empty state shows the
        // same Add button, disabled under the same condition.
        builder.OpenComponent<DataTable<ProcedureLogDto>>(4);
        builder.AddComponentParameter(5, "Items", (IEnumerable<ProcedureLogDto>)_items);
        builder.AddComponentParameter(6, "Loading", _loading);
        builder.AddComponentParameter(7, "ShowSearch", false);
        builder.AddComponentParameter(8, "CountLabel", (string)L["Procedures"]);
        builder.AddComponentParameter(9, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(10, "EmptyIcon", EmptyIcon);
        builder.AddAttribute(11, "Filters", (RenderFragment)RenderFilters);
        builder.AddAttribute(12, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(13, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddAttribute(14, "RowTemplate", (RenderFragment<ProcedureLogDto>)(item => b => RenderRow(b, item)));
        builder.AddAttribute(15, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(16);
        builder.AddComponentParameter(17, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        builder.AddComponentParameter(18, "Visible", _dialogVisible);
        // Two-way binding: when MudDialog reports a visibility change, the field is updated so the
        // next render passes the same value back.
        builder.AddComponentParameter(19, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => _dialogVisible = v));
        builder.AddAttribute(20, "TitleContent", (RenderFragment)RenderDialogTitle);
        builder.AddAttribute(21, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(22, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAutocomplete<PatientDto>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", (string)L["SearchPatient"]);
        builder.AddComponentParameter(3, "Value", _selectedPatient);
        // The autocomplete calls SearchPatients with the typed text and a cancellation token.
        builder.AddComponentParameter(4, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        builder.AddComponentParameter(5, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
        builder.AddComponentParameter(6, "Dense", true);
        // With this set, clearing the text resets the value to null, which reaches
        // OnPatientSelected and empties the list.
        builder.AddComponentParameter(7, "ResetValueOnEmptyText", true);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
        builder.AddComponentParameter(9, "Style", "min-width:220px;");
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        // The button stays disabled until a patient is selected, because OpenNew takes PatientId
        // from _selectedPatient.
        builder.AddComponentParameter(5, "Disabled", _selectedPatient == null);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Add"])));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Writes one MudTh for each of the six keys in HeaderKeys.
        foreach (var key in HeaderKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L[key])));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each cell gets its own outer sequence, 0 to 5, and AddCell wraps it in a region so the inner
    /// numbering can restart at 0.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, ProcedureLogDto item)
    {
        AddCell(builder, 0, "ProcedureName", b => b.AddContent(0, item.ProcedureName));
        AddCell(builder, 1, "Date", b => b.AddContent(0, item.ProcedureDate.ToString("d")));
        AddCell(builder, 2, "PerformedBy", b => b.AddContent(0, item.PerformedBy));
        AddCell(builder, 3, "Outcome", b =>
        {
            b.OpenComponent<StatusPill>(0);
            b.AddComponentParameter(1, "Tone", GetOutcomeTone(item.Outcome));
            b.AddComponentParameter(2, "Label", item.OutcomeName);
            b.CloseComponent();
        });
        // For example, 45 minutes shows as "45" followed by the localized MinUnit text, and a null
        // duration shows "-".
        AddCell(builder, 4, "Duration", b => b.AddContent(0, item.DurationMinutes.HasValue ? $"{item.DurationMinutes} {L["MinUnit"]}" : "-"));
        AddCell(builder, 5, "Actions", b =>
        {
            b.OpenComponent<MudIconButton>(0);
            b.AddComponentParameter(1, "Icon", EditIcon);
            b.AddComponentParameter(2, "Size", Size.Small);
            // The lambdas capture this row's item, so each row's Edit and Delete buttons act on
            // that row only.
            b.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(item)));
            b.AddComponentParameter(4, "aria-label", (string)L["Edit"]);
            b.CloseComponent();

            b.OpenComponent<MudIconButton>(5);
            b.AddComponentParameter(6, "Icon", DeleteIcon);
            b.AddComponentParameter(7, "Size", Size.Small);
            b.AddComponentParameter(8, "Color", Color.Error);
            b.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
            b.AddComponentParameter(10, "aria-label", (string)L["Delete"]);
            b.CloseComponent();
        });
    }

    /// <summary>
    /// OpenRegion gives each cell a separate sequence space, so the 0 to 2 numbering used here does
    /// not clash between cells. The same localized key serves as DataLabel, which MudTd uses to
    /// label the cell.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", (string)L[labelKey]);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        // Shows "Edit" when _form has an Id and "AddNew" otherwise, followed by the localized
        // "Procedure".
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
            b.AddContent(0, $"{(_form.Id.HasValue ? L["Edit"] : L["AddNew"])} {L["Procedure"]}")));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        AddTextField(builder, 0, "ProcedureName", _form.ProcedureName, v => _form.ProcedureName = v, required: true);
        AddTextField(builder, 1, "ProcedureCode", _form.ProcedureCode, v => _form.ProcedureCode = v);

        builder.OpenComponent<MudDatePicker>(2);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Date", (DateTime?)_form.ProcedureDate);
        // Clearing the picker stores today's date instead of null, so ProcedureDate always holds a
        // value.
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d => _form.ProcedureDate = d ?? DateTime.Today));
        builder.AddComponentParameter(6, "Label", (string)L["Date"]);
        builder.CloseComponent();

        AddTextField(builder, 7, "PerformedBy", _form.PerformedBy, v => _form.PerformedBy = v, required: true);
        AddTextField(builder, 8, "AnesthesiaType", _form.AnesthesiaType, v => _form.AnesthesiaType = v);

        builder.OpenComponent<MudNumericField<int?>>(9);
        builder.AddComponentParameter(10, "Variant", Variant.Outlined);
        builder.AddComponentParameter(11, "Label", (string)L["DurationMinutes"]);
        builder.AddComponentParameter(12, "Margin", Margin.Dense);
        builder.AddComponentParameter(13, "Value", _form.DurationMinutes);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => _form.DurationMinutes = v));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<ProcedureOutcome>>(15);
        builder.AddComponentParameter(16, "Variant", Variant.Outlined);
        builder.AddComponentParameter(17, "Label", (string)L["Outcome"]);
        builder.AddComponentParameter(18, "Margin", Margin.Dense);
        builder.AddComponentParameter(19, "Value", _form.Outcome);
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<ProcedureOutcome>(this, v => _form.Outcome = v));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(b =>
        {
            // Adds one item for each ProcedureOutcome member, labeled by using the member name as
            // the localization key.
            foreach (var o in Enum.GetValues<ProcedureOutcome>())
            {
                b.OpenComponent<MudSelectItem<ProcedureOutcome>>(0);
                b.AddComponentParameter(1, "Value", o);
                b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, (string)L[o.ToString()])));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        AddTextField(builder, 22, "OperativeNotes", _form.OperativeNotes, v => _form.OperativeNotes = v, lines: 3);
        AddTextField(builder, 23, "Complications", _form.Complications, v => _form.Complications = v);
    }

    /// <summary>
    /// Required with its RequiredError message, and Lines, are added only when requested; the
    /// region keeps sequences 4 to 6 valid when they are skipped.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string labelKey, string? value, Action<string> setValue, bool required = false, int? lines = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", (string)L[labelKey]);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        if (required)
        {
            builder.AddComponentParameter(4, "Required", true);
            builder.AddComponentParameter(5, "RequiredError", (string)L["Required"]);
        }
        if (lines.HasValue)
            builder.AddComponentParameter(6, "Lines", lines.Value);
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        // Cancel only hides the dialog and leaves _form as it is; the next OpenNew or OpenEdit
        // replaces it.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogVisible = false));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Cancel"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, (string)L["Save"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// A null search text becomes an empty string. A failed result gives an empty list, so the
    /// autocomplete shows no matches.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        var result = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return result.Valid ? result.Response! : Array.Empty<PatientDto>();
    }

    /// <summary>
    /// Selecting a patient loads that patient's entries. Clearing the selection empties the list
    /// without calling the service.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
        if (patient is not null)
            await LoadData();
        else
            _items = [];
    }

    /// <summary>
    /// _loading is set before the await so the table can show its loading state during the call. On
    /// a failed result _items keeps its previous contents.
    /// </summary>
    private async Task LoadData()
    {
        _loading = true;
        var result = await ProcedureLogService.GetByPatientAsync(_selectedPatient!.Id);
        if (result.Valid) _items = result.Response!.ToList();
        _loading = false;
    }

    /// <summary>
    /// A new form takes PatientId from the current selection and defaults the date to today; Id
    /// stays null, so the dialog title reads AddNew.
    /// </summary>
    private void OpenNew()
    {
        _form = new ProcedureLogCreateUpdateDto
        {
            PatientId = _selectedPatient!.Id,
            ProcedureDate = DateTime.Today
        };
        _dialogVisible = true;
    }

    /// <summary>
    /// Copies each editable field from the row into a fresh form, so typing in the dialog does not
    /// change the listed row until a save and reload.
    /// </summary>
    private void OpenEdit(ProcedureLogDto d)
    {
        _form = new ProcedureLogCreateUpdateDto
        {
            Id = d.Id, PatientId = d.PatientId,
            ProcedureName = d.ProcedureName, ProcedureCode = d.ProcedureCode,
            ProcedureDate = d.ProcedureDate, PerformedBy = d.PerformedBy,
            AnesthesiaType = d.AnesthesiaType, DurationMinutes = d.DurationMinutes,
            Outcome = d.Outcome, Complications = d.Complications,
            OperativeNotes = d.OperativeNotes
        };
        _dialogVisible = true;
    }

    /// <summary>
    /// On success it shows a message, closes the dialog and reloads the list. On failure it shows
    /// the service's error message and leaves the dialog open with the entered values.
    /// </summary>
    private async Task Save()
    {
        var result = await ProcedureLogService.CreateOrUpdateAsync(_form);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _dialogVisible = false;
            await LoadData();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Asks for confirmation and shows the procedure's name; if the user declines, it returns
    /// before any service call. A successful delete shows a message and reloads the list.
    /// </summary>
    private async Task Delete(ProcedureLogDto d)
    {
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.ProcedureName)) return;
        var result = await ProcedureLogService.DeleteAsync(d.Id);
        if (result.Valid) { Snackbar.Add(L["DeletedSuccessfully"], Severity.Success); await LoadData(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Chooses the status pill tone for each outcome; any value not listed falls to Neutral.
    /// </summary>
    private static StatusTone GetOutcomeTone(ProcedureOutcome outcome) => outcome switch
    {
        ProcedureOutcome.Successful => StatusTone.Success,
        ProcedureOutcome.Complicated => StatusTone.Warning,
        ProcedureOutcome.Failed => StatusTone.Danger,
        ProcedureOutcome.Aborted => StatusTone.Muted,
        _ => StatusTone.Neutral
    };
}
