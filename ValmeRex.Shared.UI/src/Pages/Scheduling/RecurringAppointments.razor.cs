/*
 * Blazor page, routed and requiring authorization, that lists recurring appointments from the
 * recurring-appointment service and lets the user create one or pause, resume or cancel existing
 * ones. The render tree is built by hand: BuildRenderTree emits a page header, an optional inline
 * create form and a data table whose toolbar, header, rows and empty-state action come from
 * private render-fragment methods. Form state lives in _editDto plus the separate _startDate and
 * _endDate fields, which Save copies into the DTO before calling CreateAsync. Every successful
 * mutation shows a snackbar and reloads the whole list through LoadData, which also runs once on
 * initialization.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Scheduling;

[Authorize]
[Route("/recurring-appointments")]
public class RecurringAppointments : ComponentBase
{
    /// <summary>
    /// SVG path markup strings, passed as the Icon, StartIcon or EmptyIcon parameter of the
    /// MudBlazor components below.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string RepeatIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7 7h10v3l4-4-4-4v3H5v6h2V7zm10 10H7v-3l-4 4 4 4v-3h12v-6h-2v4z\"/>";
    private const string PauseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19h4V5H6v14zm8-14v14h4V5h-4z\"/>";
    private const string ResumeIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>";
    private const string CancelIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";

    /// <summary>
    /// Set by dependency injection before any lifecycle method runs; the null! initializers only
    /// silence nullable warnings.
    /// </summary>
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] IDialogService DialogService { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] ValmeRex.Services.Interfaces.IPatientService PatientService { get; set; } = null!;
    [Inject] ValmeRex.Services.Interfaces.IRecurringAppointmentService RecurringService { get; set; } = null!;

    /// <summary>
    /// Replaced as a whole by LoadData, and only when the service answer is valid with a non-null
    /// list; on failure the previous rows stay on screen.
    /// </summary>
    private List<RecurringAppointmentDto> _items = [];
    /// <summary>
    /// Starts true so the table shows its loading state until the first LoadData completes.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// The form renders only when this flag is set and _editDto is non-null; Add sets both, while
    /// the form's Cancel button and a successful Save clear only the flag.
    /// </summary>
    private bool _showForm;
    private RecurringAppointmentCreateDto? _editDto;
    /// <summary>
    /// The date pickers bind DateTime? values, so the dates are held here and copied into _editDto
    /// by Save.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;

    /// <summary>
    /// Sequence numbers are fixed literals, so the diff stays stable whether or not the conditional
    /// form block (2 to 8) is emitted; the table always uses 9 onward.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["RecurringAppointments"].Value);
        builder.CloseComponent();

        if (_showForm && _editDto is not null)
        {
            // Receives the current DTO instance as Key, so each Add, which creates a new instance,
            // hands it a changed key.
            builder.OpenComponent<RevealOnChange>(2);
            builder.AddComponentParameter(3, "Key", _editDto);
            builder.AddComponentParameter(4, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(5);
            builder.AddComponentParameter(6, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(7, "Elevation", 2);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<RecurringAppointmentDto>>(9);
        builder.AddComponentParameter(10, "Items", (IEnumerable<RecurringAppointmentDto>)_items);
        builder.AddComponentParameter(11, "Loading", _isLoading);
        builder.AddComponentParameter(12, "ShowSearch", false);
        builder.AddComponentParameter(13, "CountLabel", L["RecurringAppointments"].Value);
        builder.AddComponentParameter(14, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(15, "EmptyIcon", RepeatIcon);
        builder.AddAttribute(16, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(17, "HeaderContent", (RenderFragment)RenderHeader);
        // Wraps each item in a fragment that calls RenderRow, producing the RenderFragment<T>
        // shape the table expects.
        builder.AddAttribute(18, "RowTemplate", (RenderFragment<RecurringAppointmentDto>)(item => b => RenderRow(b, item)));
        // The same Add button serves as the toolbar action and as the action shown when the list
        // is empty.
        builder.AddAttribute(19, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderFormFields);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-end mt-4");

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        // Only hides the form; _editDto and the date fields keep their values until the next Add.
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showForm = false; }));
        builder.AddComponentParameter(7, "Class", "me-2");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, L["Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(9);
        builder.AddComponentParameter(10, "Variant", Variant.Filled);
        builder.AddComponentParameter(11, "Color", Color.Primary);
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(b => b.AddContent(0, L["Save"].Value)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Each field is wrapped in its own region by RenderGridItem, so every field's inner sequence
    /// numbers can restart at 0.
    /// </summary>
    private void RenderFormFields(RenderTreeBuilder builder)
    {
        RenderGridItem(builder, 0, RenderPatientField);
        RenderGridItem(builder, 1, RenderPatternField);
        RenderGridItem(builder, 2, RenderIntervalField);
        // The date fields get the current value plus a setter closure that writes back into
        // _startDate or _endDate.
        RenderGridItem(builder, 3, b => RenderDateField(b, "StartDate", _startDate, value => { _startDate = value; }));
        RenderGridItem(builder, 4, b => RenderDateField(b, "EndDate", _endDate, value => { _endDate = value; }));
        RenderGridItem(builder, 5, RenderMaxOccurrencesField);
    }

    /// <summary>
    /// The region isolates the inner sequence numbers 0 to 3 from the caller's; xs 12 gives full
    /// width on the smallest screens and sm 4 gives three items per row, so the six fields form two
    /// rows.
    /// </summary>
    private static void RenderGridItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 4);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderPatientField(RenderTreeBuilder builder)
    {
        // No Value is bound here, so a selection only writes PatientId; a null selection leaves
        // the previously chosen PatientId in place.
        builder.OpenComponent<MudAutocomplete<PatientDto>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["Patient"].Value);
        builder.AddComponentParameter(3, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        // Guards against a null patient, yielding an empty string instead of throwing.
        builder.AddComponentParameter(4, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, p =>
        {
            if (p is not null) _editDto!.PatientId = p.Id;
        }));
        builder.CloseComponent();
    }

    private void RenderPatternField(RenderTreeBuilder builder)
    {
        // The option values double as localization keys, both for the option labels and for the
        // pattern column of each row.
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["Pattern"].Value);
        // The null-forgiving operator relies on the form being rendered only when _editDto is
        // non-null, per the check in BuildRenderTree.
        builder.AddComponentParameter(3, "Value", _editDto!.RecurrencePattern);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editDto!.RecurrencePattern = value; }));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
        {
            RenderPatternOption(b, 0, "Daily");
            RenderPatternOption(b, 1, "Weekly");
            RenderPatternOption(b, 2, "BiWeekly");
            RenderPatternOption(b, 3, "Monthly");
        }));
        builder.CloseComponent();
    }

    private void RenderPatternOption(RenderTreeBuilder builder, int sequence, string pattern)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<string>>(0);
        builder.AddComponentParameter(1, "Value", pattern);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, L[pattern].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderIntervalField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNumericField<int>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["IntervalDays"].Value);
        // The interval is stored separately from the pattern; choosing a pattern does not change
        // IntervalDays.
        builder.AddComponentParameter(3, "Min", 1);
        builder.AddComponentParameter(4, "Value", _editDto!.IntervalDays);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _editDto!.IntervalDays = value; }));
        builder.CloseComponent();
    }

    private void RenderDateField(RenderTreeBuilder builder, string labelKey, DateTime? date, Action<DateTime?> dateChanged)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Date", date);
        builder.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, dateChanged));
        builder.CloseComponent();
    }

    private void RenderMaxOccurrencesField(RenderTreeBuilder builder)
    {
        // Uses int? so the field can be left empty and MaxOccurrences stays null; Min is cast to
        // int? to match the component's generic type.
        builder.OpenComponent<MudNumericField<int?>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["MaxOccurrences"].Value);
        builder.AddComponentParameter(3, "Min", (int?)1);
        builder.AddComponentParameter(4, "Value", _editDto!.MaxOccurrences);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { _editDto!.MaxOccurrences = value; }));
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Header order must match the cell order emitted by RenderRow, since the two are built
        // independently.
        RenderHeaderCell(builder, 0, "Patient");
        RenderHeaderCell(builder, 1, "Pattern");
        RenderHeaderCell(builder, 2, "Interval");
        RenderHeaderCell(builder, 3, "Status");
        RenderHeaderCell(builder, 4, "NextDate");
        RenderHeaderCell(builder, 5, "Actions");
    }

    private void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string labelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, L[labelKey].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Cells carry region sequences 0 to 5, matching the header; the pattern and status strings are
    /// also localization keys.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, RecurringAppointmentDto item)
    {
        RenderCell(builder, 0, "Patient", b => b.AddContent(0, item.PatientName));
        RenderCell(builder, 1, "Pattern", b => b.AddContent(0, L[item.RecurrencePattern].Value));
        RenderCell(builder, 2, "Interval", b =>
        {
            b.AddContent(0, item.IntervalDays);
            b.AddContent(1, " " + L["DaysUnit"].Value);
        });
        RenderCell(builder, 3, "Status", b =>
        {
            b.OpenComponent<StatusPill>(0);
            // Only the exact string "Active" gets the success tone; every other status, such as
            // "Paused", is shown neutral.
            b.AddComponentParameter(1, "Tone", item.Status == "Active" ? StatusTone.Success : StatusTone.Neutral);
            b.AddComponentParameter(2, "Label", L[item.Status].Value);
            b.CloseComponent();
        });
        // Formats as two-digit day, two-digit month and four-digit year separated by slashes; a
        // null date yields an empty cell.
        RenderCell(builder, 4, "NextDate", b => b.AddContent(0, item.NextOccurrenceDate?.ToString("dd/MM/yyyy")));
        RenderCell(builder, 5, "Actions", b => RenderActions(b, item));
    }

    private void RenderCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        // Gives each cell its localized column name as DataLabel, using the same keys as the
        // header.
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderActions(RenderTreeBuilder builder, RecurringAppointmentDto item)
    {
        // Active rows get a pause button and Paused rows a resume button, in distinct regions 0
        // and 1 so a status change swaps them cleanly; any other status gets neither, and every
        // row gets the cancel button in region 2.
        if (item.Status == "Active")
            RenderActionButton(builder, 0, "EncPauseVisit", PauseIcon, Color.Warning, () => Pause(item));
        else if (item.Status == "Paused")
            RenderActionButton(builder, 1, "Resume", ResumeIcon, Color.Success, () => Resume(item));
        RenderActionButton(builder, 2, "Cancel", CancelIcon, Color.Error, () => Cancel(item));
    }

    private void RenderActionButton(RenderTreeBuilder builder, int sequence, string labelKey, string icon, Color color, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "aria-label", L[labelKey]);
        builder.AddComponentParameter(2, "title", L[labelKey]);
        builder.AddComponentParameter(3, "Icon", icon);
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "Color", color);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Loads the list once when the page is first initialized; later reloads come only from the
    /// mutation handlers.
    /// </summary>
    protected override async Task OnInitializedAsync() => await LoadData();

    private async Task<IEnumerable<PatientDto>> SearchPatients(string term, CancellationToken ct)
    {
        // A blank or whitespace term returns no suggestions without calling the service.
        if (string.IsNullOrWhiteSpace(term)) return [];
        var r = await PatientService.SearchPatientsAsync(term, ct);
        // An invalid answer or a null response list both become an empty suggestion list.
        return r.Valid ? r.Response ?? [] : [];
    }

    /// <summary>
    /// The finally block clears the loading flag even if the service call throws; the page
    /// re-renders when the surrounding event handler or lifecycle method completes.
    /// </summary>
    private async Task LoadData()
    {
        _isLoading = true;
        try
        {
            var r = await RecurringService.GetActiveAsync(CancellationToken.None);
            if (r.Valid && r.Response is not null) _items = r.Response.ToList();
        }
        finally { _isLoading = false; }
    }

    private void Add()
    {
        // Each Add starts from a fresh DTO with today's start date, which also gives
        // RevealOnChange a new key.
        _editDto = new RecurringAppointmentCreateDto();
        _startDate = DateTime.Today;
        _showForm = true;
    }

    private async Task Save()
    {
        if (_editDto is null) return;
        // Falls back to today when the start picker was cleared; the end date is copied as is,
        // null included.
        _editDto.StartDate = _startDate ?? DateTime.Today;
        _editDto.EndDate = _endDate;
        var result = await RecurringService.CreateAsync(_editDto);
        // On success the form closes and the list reloads; on failure the form stays open with the
        // entered values and the service error is shown.
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showForm = false;
            await LoadData();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Pause and Resume follow the same pattern: call the service by Id, then on success show a
    /// snackbar and reload so the row's status and buttons update.
    /// </summary>
    private async Task Pause(RecurringAppointmentDto item)
    {
        var r = await RecurringService.PauseAsync(item.Id);
        if (r.Valid) { Snackbar.Add(L["SavedSuccessfully"], Severity.Success); await LoadData(); }
        else Snackbar.Add(r.GetErrorMessage(), Severity.Error);
    }
    private async Task Resume(RecurringAppointmentDto item)
    {
        var r = await RecurringService.ResumeAsync(item.Id);
        if (r.Valid) { Snackbar.Add(L["SavedSuccessfully"], Severity.Success); await LoadData(); }
        else Snackbar.Add(r.GetErrorMessage(), Severity.Error);
    }

    private async Task Cancel(RecurringAppointmentDto item)
    {
        // Asks for confirmation, naming the patient; declining returns before any service call is
        // made.
        var confirmed = await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmCancelAsync(DialogService, L, item.PatientName);
        if (!confirmed) return;
        var r = await RecurringService.CancelAsync(item.Id);
        if (r.Valid) { Snackbar.Add(L["DeletedSuccessfully"], Severity.Success); await LoadData(); }
        else Snackbar.Add(r.GetErrorMessage(), Severity.Error);
    }
}
