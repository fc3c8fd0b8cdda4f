/*
 * Renders a dictation sessions page inside a module guard for the "SpeechDictation" module: a
 * table of sessions with a patient filter, plus an inline dialog that creates or edits one
 * session. The render tree is built by hand, and every event callback writes into component fields
 * (_selectedPatient, _dto, _dialogPatient, _showDialog) that the next render reads back.
 * LoadSessions is the only place the table's list is replaced. It runs on initialization, after
 * the filter patient changes, after a successful save and after an approval. Both patient pickers
 * share SearchPatients, and the dialog edits a single DTO that NewSession or EditSession replaces
 * before opening it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using StatusTone = ValmeRex.Shared.UI.Components.Primitives.StatusTone;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Only authenticated users can reach the "/dictation" route; the ModuleGuard rendered below adds a
/// further check keyed on the module name.
/// </summary>
[Authorize]
[Route("/dictation")]
public class Dictation : ComponentBase
{
    /// <summary>
    /// SVG inner markup passed straight to MudBlazor icon parameters. The empty-state icon and the
    /// three button icons below all use this form.
    /// </summary>
    private const string MicOutlinedIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M12,14c1.66,0,3-1.34,3-3V5c0-1.66-1.34-3-3-3S9,3.34,9,5v6C9,12.66,10.34,14,12,14z\"/><path d=\"M17,11c0,2.76-2.24,5-5,5s-5-2.24-5-5H5c0,3.53,2.61,6.43,6,6.92V21h2v-3.08c3.39-0.49,6-3.39,6-6.92H17z\"/></g></g>";
    private const string MicIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 14c1.66 0 2.99-1.34 2.99-3L15 5c0-1.66-1.34-3-3-3S9 3.34 9 5v6c0 1.66 1.34 3 3 3zm5.3-3c0 3-2.54 5.1-5.3 5.1S6.7 14 6.7 11H5c0 3.41 2.72 6.23 6 6.72V21h2v-3.28c3.28-.48 6-3.3 6-6.72h-1.7z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string CheckCircleIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";

    /// <summary>
    /// Filled by dependency injection before OnInitializedAsync runs, which is why the non-null
    /// default placeholders are never dereferenced.
    /// </summary>
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private IDictationService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    /// <summary>
    /// Patient chosen in the filter above the table; null means the table lists all sessions
    /// instead of one patient's.
    /// </summary>
    private PatientDto? _selectedPatient;
    private List<DictationSessionDto> _sessions = new();
    /// <summary>
    /// Edit buffer bound two-way to the dialog fields. NewSession and EditSession assign a fresh
    /// instance, so values typed during an earlier edit do not carry over.
    /// </summary>
    private DictationSessionCreateUpdateDto _dto = new();
    private bool _showDialog;
    /// <summary>
    /// Kept separate from _selectedPatient so that picking a patient inside the dialog changes only
    /// the session being edited, not the table filter.
    /// </summary>
    private PatientDto? _dialogPatient;

    /// <summary>
    /// Sequence numbers are literal and increase in source order. Blazor's diff matches elements by
    /// them, so new elements need new constant numbers rather than numbers computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "SpeechDictation");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(3);
            content.AddComponentParameter(4, "Title", (string)L["Dictation"]);
            content.CloseComponent();

            // Receives the current _sessions reference. Because LoadSessions assigns a new list,
            // the table sees a changed parameter after each reload.
            content.OpenComponent<DataTable<DictationSessionDto>>(5);
            content.AddComponentParameter(6, "Items", (IEnumerable<DictationSessionDto>)_sessions);
            content.AddComponentParameter(7, "ShowSearch", false);
            content.AddComponentParameter(8, "CountLabel", (string)L["Dictation"]);
            content.AddComponentParameter(9, "EmptyTitle", (string)L["NoDataAvailable"]);
            content.AddComponentParameter(10, "EmptyIcon", MicOutlinedIcon);
            content.AddAttribute(11, "Filters", (RenderFragment)(filters =>
            {
                // Filter picker. Its value comes from _selectedPatient and changes go through
                // OnPatientSelected, so the field and the table stay in step.
                filters.OpenComponent<MudAutocomplete<PatientDto>>(12);
                filters.AddComponentParameter(13, "Variant", Variant.Outlined);
                filters.AddComponentParameter(14, "Label", (string)L["SearchPatients"]);
                filters.AddComponentParameter(15, "Value", _selectedPatient);
                filters.AddComponentParameter(16, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                // Null-safe, so an empty selection displays as an empty string rather than
                // throwing.
                filters.AddComponentParameter(17, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                filters.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                filters.AddComponentParameter(19, "Margin", Margin.Dense);
                filters.AddComponentParameter(20, "Style", "min-width:300px;");
                filters.CloseComponent();
            }));
            content.AddAttribute(21, "ToolbarActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(22);
                actions.AddComponentParameter(23, "Variant", Variant.Filled);
                actions.AddComponentParameter(24, "Color", Color.Primary);
                actions.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewSession));
                actions.AddComponentParameter(26, "StartIcon", MicIcon);
                actions.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, (string)L["NewDictation"])));
                actions.CloseComponent();
            }));
            content.AddAttribute(29, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(30);
                header.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, (string)L["Patient"])));
                header.CloseComponent();
                header.OpenComponent<MudTh>(33);
                header.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, (string)L["TargetField"])));
                header.CloseComponent();
                header.OpenComponent<MudTh>(36);
                header.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, (string)L["Status"])));
                header.CloseComponent();
                header.OpenComponent<MudTh>(39);
                header.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, (string)L["Duration"])));
                header.CloseComponent();
                header.OpenComponent<MudTh>(42);
                header.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, (string)L["CreatedDate"])));
                header.CloseComponent();
                header.OpenComponent<MudTh>(45);
                header.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, (string)L["Actions"])));
                header.CloseComponent();
            }));
            // Invoked once per session; context is that row's DictationSessionDto, and each cell
            // lambda closes over it.
            content.AddAttribute(48, "RowTemplate", (RenderFragment<DictationSessionDto>)(context => row =>
            {
                row.OpenComponent<MudTd>(49);
                row.AddComponentParameter(50, "DataLabel", (string)L["Patient"]);
                row.AddAttribute(51, "ChildContent", (RenderFragment)(cell => cell.AddContent(52, context.PatientName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(53);
                row.AddComponentParameter(54, "DataLabel", (string)L["TargetField"]);
                row.AddAttribute(55, "ChildContent", (RenderFragment)(cell => cell.AddContent(56, context.TargetField)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(57);
                row.AddComponentParameter(58, "DataLabel", (string)L["Status"]);
                row.AddAttribute(59, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<StatusPill>(60);
                    // The pill colour comes from GetStatusTone, while the label shows the raw
                    // status name.
                    cell.AddComponentParameter(61, "Tone", GetStatusTone(context.StatusName));
                    cell.AddComponentParameter(62, "Label", context.StatusName);
                    cell.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(63);
                row.AddComponentParameter(64, "DataLabel", (string)L["Duration"]);
                // Formats whole seconds as minutes:seconds. For example, 125 gives 125/60 = 2 and
                // 125%60 = 5, shown as "2:05". Zero or negative durations show "-".
                row.AddAttribute(65, "ChildContent", (RenderFragment)(cell => cell.AddContent(66,
                    context.DurationSeconds > 0 ? $"{context.DurationSeconds / 60}:{context.DurationSeconds % 60:D2}" : "-")));
                row.CloseComponent();

                row.OpenComponent<MudTd>(67);
                row.AddComponentParameter(68, "DataLabel", (string)L["CreatedDate"]);
                // "g" is the general short date and time pattern of the current culture.
                row.AddAttribute(69, "ChildContent", (RenderFragment)(cell => cell.AddContent(70, context.StartedAt.ToString("g"))));
                row.CloseComponent();

                row.OpenComponent<MudTd>(71);
                row.AddComponentParameter(72, "DataLabel", (string)L["Actions"]);
                row.AddAttribute(73, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(74);
                    cell.AddComponentParameter(75, "Icon", EditIcon);
                    cell.AddComponentParameter(76, "Size", Size.Small);
                    cell.AddComponentParameter(77, "aria-label", L["Edit"]);
                    // The lambda captures this row's context, so each edit button opens its own
                    // session.
                    cell.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSession(context)));
                    cell.CloseComponent();
                    // The approve button appears only when the status is exactly "Transcribed".
                    // The comparison is ordinal and case-sensitive, so other spellings hide it.
                    if (context.StatusName == "Transcribed")
                    {
                        cell.OpenComponent<MudIconButton>(79);
                        cell.AddComponentParameter(80, "Icon", CheckCircleIcon);
                        cell.AddComponentParameter(81, "Color", Color.Success);
                        cell.AddComponentParameter(82, "Size", Size.Small);
                        cell.AddComponentParameter(83, "aria-label", L["Approve"]);
                        cell.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveSession(context.Id)));
                        cell.CloseComponent();
                    }
                }));
                row.CloseComponent();
            }));
            content.CloseComponent();

            // Declared inline rather than opened through a dialog service, so visibility is driven
            // entirely by _showDialog on each render.
            content.OpenComponent<MudDialog>(85);
            content.AddComponentParameter(86, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            content.AddComponentParameter(87, "Visible", _showDialog);
            // Writes back when the dialog closes itself, keeping _showDialog consistent for the
            // next render.
            content.AddComponentParameter(88, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDialog = value));
            content.AddAttribute(89, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(90);
                title.AddComponentParameter(91, "Typo", Typo.h6);
                title.AddAttribute(92, "ChildContent", (RenderFragment)(text => text.AddContent(93, (string)L["DictationSession"])));
                title.CloseComponent();
            }));
            content.AddAttribute(94, "DialogContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MudAutocomplete<PatientDto>>(95);
                dialog.AddComponentParameter(96, "Variant", Variant.Outlined);
                dialog.AddComponentParameter(97, "Label", (string)L["Patient"]);
                dialog.AddComponentParameter(98, "Value", _dialogPatient);
                dialog.AddComponentParameter(99, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                dialog.AddComponentParameter(100, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                // Keeps the displayed patient and _dto.PatientId together. Clearing the picker
                // sets the id to Guid.Empty.
                dialog.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, p =>
                {
                    _dialogPatient = p;
                    _dto.PatientId = p?.Id ?? Guid.Empty;
                }));
                dialog.AddComponentParameter(102, "Margin", Margin.Dense);
                dialog.CloseComponent();

                dialog.OpenComponent<MudTextField<string>>(103);
                dialog.AddComponentParameter(104, "Variant", Variant.Outlined);
                dialog.AddComponentParameter(105, "Label", (string)L["TargetField"]);
                dialog.AddComponentParameter(106, "Margin", Margin.Dense);
                dialog.AddComponentParameter(107, "Value", _dto.TargetField);
                dialog.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dto.TargetField = value));
                dialog.CloseComponent();

                dialog.OpenComponent<MudTextField<string>>(109);
                dialog.AddComponentParameter(110, "Variant", Variant.Outlined);
                dialog.AddComponentParameter(111, "Label", (string)L["TranscribedText"]);
                dialog.AddComponentParameter(112, "Lines", 8);
                dialog.AddComponentParameter(113, "Margin", Margin.Dense);
                dialog.AddComponentParameter(114, "Value", _dto.RawTranscript);
                dialog.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dto.RawTranscript = value));
                dialog.CloseComponent();

                dialog.OpenComponent<MudTextField<string>>(116);
                dialog.AddComponentParameter(117, "Variant", Variant.Outlined);
                dialog.AddComponentParameter(118, "Label", (string)L["Language"]);
                dialog.AddComponentParameter(119, "Margin", Margin.Dense);
                dialog.AddComponentParameter(120, "Value", _dto.Language);
                dialog.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _dto.Language = value));
                dialog.CloseComponent();
            }));
            content.AddAttribute(122, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(123);
                actions.AddComponentParameter(124, "Variant", Variant.Text);
                // Cancel only hides the dialog. _dto keeps its edits until NewSession or
                // EditSession replaces it.
                actions.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDialog = false));
                actions.AddAttribute(126, "ChildContent", (RenderFragment)(text => text.AddContent(127, (string)L["Cancel"])));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(128);
                actions.AddComponentParameter(129, "Variant", Variant.Filled);
                actions.AddComponentParameter(130, "Color", Color.Primary);
                // Saving goes through SaveSession, which closes the dialog only on success.
                actions.AddComponentParameter(131, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSession));
                actions.AddAttribute(132, "ChildContent", (RenderFragment)(text => text.AddContent(133, (string)L["Save"])));
                actions.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Fills the table once when the component starts, using the unfiltered list because no patient
    /// is selected yet.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadSessions();
    }
    /// <summary>
    /// Chooses the per-patient query when a filter patient is set and the full list otherwise. The
    /// result is copied into a new list.
    /// </summary>
    private async Task LoadSessions()
    {
        var result = _selectedPatient != null
            ? await Service.GetPatientSessionsAsync(_selectedPatient.Id)
            : await Service.GetSessionsAsync();
        // On an invalid result _sessions is left unchanged, so the table keeps showing the
        // previous rows.
        if (result.Valid)
        {
            _sessions = result.Response!.ToList();
        }
    }
    /// <summary>
    /// Shared search callback for both autocompletes. The cancellation token from MudBlazor is
    /// forwarded so superseded searches can stop.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank or whitespace input returns no suggestions without calling the service. A failed
        // search also yields an empty list.
        if (string.IsNullOrWhiteSpace(value)) return Array.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid ? result.Response! : Array.Empty<PatientDto>();
    }
    /// <summary>
    /// Stores the new filter patient first because LoadSessions reads _selectedPatient to pick its
    /// query. Null returns the table to all sessions.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? p)
    {
        _selectedPatient = p;
        await LoadSessions();
    }
    /// <summary>
    /// Starts a blank DTO and prefills the patient from the current filter. With no filter both
    /// PatientId and the dialog picker start empty (Guid.Empty and null).
    /// </summary>
    private void NewSession()
    {
        _dto = new DictationSessionCreateUpdateDto { PatientId = _selectedPatient?.Id ?? Guid.Empty };
        _dialogPatient = _selectedPatient;
        _showDialog = true;
    }
    /// <summary>
    /// Copies the row's id, patient, target field and both transcripts into a fresh DTO. Keeping
    /// the Id lets CreateOrUpdateSessionAsync treat the save as an update.
    /// </summary>
    private void EditSession(DictationSessionDto s)
    {
        _dto = new DictationSessionCreateUpdateDto
        {
            Id = s.Id,
            PatientId = s.PatientId,
            TargetField = s.TargetField,
            RawTranscript = s.RawTranscript,
            EditedTranscript = s.EditedTranscript
        };
        // Reuses the filter patient object when it matches the row. Otherwise it builds a minimal
        // PatientDto holding only Id and Name, enough for the autocomplete to display the name
        // without a search.
        _dialogPatient = _selectedPatient?.Id == s.PatientId
            ? _selectedPatient
            : new PatientDto { Id = s.PatientId, Name = s.PatientName };
        _showDialog = true;
    }
    /// <summary>
    /// The dialog stays open with its contents intact when the service reports an invalid result,
    /// so the user can retry.
    /// </summary>
    private async Task SaveSession()
    {
        var result = await Service.CreateOrUpdateSessionAsync(_dto);
        if (result.Valid)
        {
            _showDialog = false;
            await LoadSessions();
        }
    }
    /// <summary>
    /// The table reloads after every approval attempt whatever the service returns, so the
    /// displayed status reflects the stored state.
    /// </summary>
    private async Task ApproveSession(Guid id)
    {
        await Service.ApproveTranscriptionAsync(id);
        await LoadSessions();
    }
    /// <summary>
    /// Maps the four known status names to pill tones; any other string, including an unexpected
    /// casing, falls back to Neutral.
    /// </summary>
    private StatusTone GetStatusTone(string status)
    {
        return status switch
        {
            "Approved" => StatusTone.Success,
            "Transcribed" => StatusTone.Info,
            "Recording" => StatusTone.Warning,
            _ => StatusTone.Neutral
        };
    }
}
