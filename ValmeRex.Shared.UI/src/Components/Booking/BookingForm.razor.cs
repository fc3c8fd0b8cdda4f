/*
 * Renders, in code rather than markup, a booking form that creates a new booking or edits an
 * existing one. On initialization it loads the active resources and doctors through the gate. In
 * edit mode it copies the stored booking into `Model`; otherwise it fills `Model` from the
 * preselection parameters, the clinic profile and the branch selection. The field callbacks write
 * either into `Model` or into private fields (patient, date, time, reason), and `Save` folds those
 * fields into `Model`. `Save` then runs a conflict check that can stop the save and list overlaps,
 * and only afterwards creates or updates the booking. The unsaved-changes guard watches `Model`
 * plus `WatchedState` and is marked clean before leaving for the new-patient page and after a
 * successful save.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Components.Booking;

/// <summary>
/// Component for creating or editing one booking; `BookingId` chooses the mode and `OnSaved` or
/// `OnCancelled` reports the outcome to the parent.
/// </summary>
public class BookingForm : ComponentBase
{
    private const string BranchIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.920,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.210-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.57,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>";
    private const string AddPatientIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

    /// <summary>
    /// Pairs the integer stored in `Model.BookingType` with the localizer key for its label; the
    /// array order is the order of the options in the type select.
    /// </summary>
    private static readonly (int Value, string Key)[] BookingTypes =
    [
        (0, "Scheduled"),
        (1, "WalkIn"),
        (2, "Recurring"),
        (3, "FollowUp")
    ];

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ITreatmentSeriesService TreatmentSeriesService { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    /// <summary>
    /// Used to resolve optional services (`BranchSelection` and the medical services catalog) at
    /// the moment they are needed. `GetService` returns null for an unregistered type, so the form
    /// still works when either service is absent.
    /// </summary>
    [Inject] private System.IServiceProvider Services { get; set; } = null!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = null!;
    [Inject] private IBookingResourceService ResourceService { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private IBookingService BookingService { get; set; } = null!;
    /// <summary>
    /// Only the initial loads in `OnInitializedAsync` and its helpers go through `Gate.RunAsync`;
    /// the search functions and `Save` call their services directly.
    /// </summary>
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    /// <summary>
    /// A value switches the form to edit mode, and `OnInitializedAsync` then loads that booking;
    /// every Preselected parameter is ignored in that case.
    /// </summary>
    [Parameter] public Guid? BookingId { get; set; }
    [Parameter] public bool ShowHeader { get; set; } = true;
    [Parameter] public Guid? PreselectedPatientId { get; set; }
    /// <summary>
    /// The date part becomes `_bookingDate`. The time part becomes `_bookingTime` only when it is
    /// not midnight, so a preselected 09:30 fills the time picker while 00:00 leaves it empty.
    /// </summary>
    [Parameter] public DateTime? PreselectedStart { get; set; }
    [Parameter] public Guid? PreselectedResourceId { get; set; }
    [Parameter] public Guid? PreselectedDoctorId { get; set; }
    /// <summary>
    /// Overrides the default `Model.BookingType` for new bookings; the values are expected to match
    /// those in `BookingTypes`.
    /// </summary>
    [Parameter] public int? PreselectedType { get; set; }
    /// <summary>
    /// Receives the booking returned by the create or update call, after the success snackbar has
    /// been shown and the guard has been marked clean.
    /// </summary>
    [Parameter] public EventCallback<BookingDto> OnSaved { get; set; }
    [Parameter] public EventCallback OnCancelled { get; set; }

    /// <summary>
    /// `LoadBooking` replaces this instance entirely, so nothing may hold on to the old reference.
    /// The guard receives the current instance on each render.
    /// </summary>
    private BookingCreateUpdateDto Model { get; set; } = new();
    /// <summary>
    /// The source of `Model.PatientId` at save time. While it is null, the Save button is disabled,
    /// the patient details and treatment series select are hidden, and a hint is shown instead.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Starts at today; `Save` falls back to today again if the picker has been cleared.
    /// </summary>
    private DateTime? _bookingDate = DateTime.Today;
    /// <summary>
    /// Optional. When it is null, `Save` stores no `StartDate`, and `AddNewPatient` passes the date
    /// at midnight.
    /// </summary>
    private TimeSpan? _bookingTime;
    private List<BookingResourceDto> _resources = [];
    private List<TreatmentSeriesDto> _treatmentSeriesList = [];
    private List<SlotTypeConfig> _slotTypes = [];
    private List<EmployeeDto> _doctors = [];
    /// <summary>
    /// The chosen visit reason. In edit mode it is rebuilt from the stored `SlotType` name alone,
    /// because only that name is known.
    /// </summary>
    private MedicalServiceDto? _reason;
    /// <summary>
    /// Set to false by the first non-cancellation failure in `SearchServices`; nothing sets it
    /// back, so the reason picker stays hidden for the rest of the component's life.
    /// </summary>
    private bool _priceListAvailable = true;
    private MudForm? _form;
    private UnsavedChangesGuard? _guard;
    /// <summary>
    /// The conflicts found by the last pre-save check. A non-empty list shows the overlap warning,
    /// relabels the save button as "book anyway", and makes the next save request an overlap.
    /// </summary>
    private List<BookingConflictDto> _conflicts = new();
    /// <summary>
    /// The guard's Enabled parameter follows this flag, so the guard stays off while
    /// `OnInitializedAsync` is still filling the form.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Kept in step with the form through `IsValid`/`IsValidChanged`. Together with `_isSaving` and
    /// `_selectedPatient`, it decides whether Save is enabled.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// Set only when a preselected patient was loaded; `OnAfterRenderAsync` uses it to run exactly
    /// one form validation and then clears it.
    /// </summary>
    private bool _validatePreselection;
    /// <summary>
    /// True while `Save` is running; it disables the save button and shows a spinner inside it.
    /// </summary>
    private bool _isSaving;

    /// <summary>
    /// Each builder call carries a literal sequence number that must stay fixed for its position in
    /// the code, because the renderer diffs frames by these numbers. Inside every separate fragment
    /// lambda the numbers only need to be unique and ascending.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ShowHeader)
        {
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", IsEditMode ? L["EditBooking"].Value : L["NewBooking"].Value);
            builder.AddComponentParameter(2, "Eyebrow", L["Appointments"].Value);
            builder.AddComponentParameter(3, "Actions", (RenderFragment)(actions =>
            {
                // The branch pill appears only when `BranchName` yields a name, which requires a
                // registered `BranchSelection` that has branches.
                if (BranchName is { } branchName)
                {
                    actions.OpenComponent<StatusPill>(4);
                    actions.AddComponentParameter(5, "Label", branchName);
                    actions.AddComponentParameter(6, "Tone", StatusTone.Brand);
                    actions.AddComponentParameter(7, "Icon", BranchIcon);
                    actions.AddComponentParameter(8, "Dot", false);
                    actions.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudCard>(9);
        builder.AddComponentParameter(10, "Class", "booking-form");
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(12);
            // The card body and its action row are built by separate methods, each of which
            // restarts its sequence numbers at zero in its own fragment.
            card.AddComponentParameter(13, "ChildContent", (RenderFragment)BuildContent);
            card.CloseComponent();

            card.OpenComponent<MudCardActions>(14);
            card.AddComponentParameter(15, "Class", "booking-form__actions");
            card.AddComponentParameter(16, "ChildContent", (RenderFragment)BuildActions);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        // The guard comes before the form and is given both the model and a snapshot function for
        // the non-model fields. Its captured reference is what `AddNewPatient` and `Save` use to
        // mark it clean.
        content.OpenComponent<UnsavedChangesGuard>(0);
        content.AddComponentParameter(1, "Model", Model);
        // It is passed as a delegate rather than a value, so every call builds a fresh snapshot of
        // the current patient, date, time and reason.
        content.AddComponentParameter(2, "Watch", (Func<object>)WatchedState);
        content.AddComponentParameter(3, "Enabled", _loaded);
        content.AddComponentReferenceCapture(4, guard => _guard = (UnsavedChangesGuard)guard);
        content.CloseComponent();

        content.OpenComponent<MudForm>(5);
        content.AddComponentParameter(6, "IsValid", _isValid);
        // Writing the form's validity back into `_isValid` re-renders the component, which updates
        // the Save button's Disabled state.
        content.AddComponentParameter(7, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
        content.AddComponentParameter(8, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<MudGrid>(9);
            form.AddComponentParameter(10, "Spacing", 3);
            form.AddComponentParameter(11, "ChildContent", (RenderFragment)BuildFields);
            form.CloseComponent();
        }));
        // `Save` and `OnAfterRenderAsync` use this captured form to trigger validation.
        content.AddComponentReferenceCapture(12, form => _form = (MudForm)form);
        content.CloseComponent();

        if (_selectedPatient is not null)
        {
            // A local copy, so the table fragment below reads the patient that was selected when
            // this render ran.
            var patient = _selectedPatient;

            content.OpenComponent<MudDivider>(13);
            content.AddComponentParameter(14, "Class", "my-4");
            content.CloseComponent();

            content.OpenComponent<PatientAlertBanner>(15);
            content.AddComponentParameter(16, "PatientId", patient.Id);
            content.CloseComponent();

            content.OpenComponent<MudText>(17);
            content.AddComponentParameter(18, "Typo", Typo.subtitle1);
            content.AddComponentParameter(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, L["PatientDetails"].Value)));
            content.CloseComponent();

            content.OpenComponent<MudSimpleTable>(21);
            content.AddComponentParameter(22, "Hover", true);
            content.AddComponentParameter(23, "Dense", true);
            content.AddComponentParameter(24, "Class", "mt-2");
            content.AddComponentParameter(25, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenElement(26, "tbody");

                table.OpenElement(27, "tr");
                // `AddLabelCell` takes the label's sequence number and offsets its inner elements
                // by 100 and 200. Label 28, for example, uses 28, 128 and 228. None of these
                // collide, because every other number in this table fragment is between 26 and 49.
                AddLabelCell(table, 28, L["Code"].Value);
                table.OpenElement(29, "td");
                table.AddContent(30, patient.Code);
                table.CloseElement();
                AddLabelCell(table, 31, L["Age"].Value);
                table.OpenElement(32, "td");
                table.AddContent(33, patient.Age);
                table.AddContent(34, " ");
                table.AddContent(35, L["Years"].Value);
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(36, "tr");
                AddLabelCell(table, 37, L["Phone"].Value);
                table.OpenElement(38, "td");
                // The `bdi` element with `dir=ltr` keeps the phone digits in left-to-right order,
                // even when the page layout runs right to left.
                table.OpenElement(39, "bdi");
                table.AddAttribute(40, "dir", "ltr");
                table.AddContent(41, patient.Phone01);
                table.CloseElement();
                table.CloseElement();
                AddLabelCell(table, 42, L["Gender"].Value);
                table.OpenElement(43, "td");
                table.AddContent(44, LocalizerExtensions.Lookup(L, patient.GenderName));
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(45, "tr");
                AddLabelCell(table, 46, L["Address"].Value);
                table.OpenElement(47, "td");
                table.AddAttribute(48, "colspan", "3");
                table.AddContent(49, patient.Address);
                table.CloseElement();
                table.CloseElement();

                table.CloseElement();
            }));
            content.CloseComponent();
        }

        // Lists every overlapping booking from the last pre-save check, under a bold title.
        if (_conflicts.Count > 0)
        {
            content.OpenComponent<MudAlert>(50);
            content.AddComponentParameter(51, "Severity", Severity.Warning);
            content.AddComponentParameter(52, "Class", "mt-4");
            content.AddComponentParameter(53, "Dense", true);
            content.AddComponentParameter(54, "ChildContent", (RenderFragment)(alert =>
            {
                alert.OpenComponent<MudText>(55);
                alert.AddComponentParameter(56, "Typo", Typo.body2);
                alert.AddComponentParameter(57, "ChildContent", (RenderFragment)(title =>
                {
                    title.OpenElement(58, "b");
                    title.AddContent(59, L["BookingOverlapTitle"].Value);
                    title.CloseElement();
                }));
                alert.CloseComponent();

                foreach (var conflict in _conflicts)
                {
                    alert.OpenComponent<MudText>(60);
                    alert.AddComponentParameter(61, "Typo", Typo.body2);
                    alert.AddComponentParameter(62, "ChildContent", (RenderFragment)(line =>
                    {
                        // Shows the conflicting booking's start as HH:mm, or its number when it
                        // has no start. A 14:05 start gives "14:05"; no start with Number 17 gives
                        // "#17".
                        line.AddContent(63, conflict.StartDate?.ToString("HH:mm") ?? $"#{conflict.Number}");
                        line.AddContent(64, " · ");
                        // Any kind other than `SamePatient` or `SameDoctor` falls through to the
                        // resource message, which is formatted with the resource name.
                        line.AddContent(65, conflict.Kind switch
                        {
                            BookingConflictKind.SamePatient => L["BookingOverlapSamePatient"].Value,
                            BookingConflictKind.SameDoctor => string.Format(L["BookingOverlapSameDoctor"].Value, conflict.DoctorName),
                            _ => string.Format(L["BookingOverlapSameResource"].Value, conflict.ResourceName)
                        });
                        line.AddContent(66, " · ");
                        line.AddContent(67, conflict.PatientName);
                    }));
                    alert.CloseComponent();
                }
            }));
            content.CloseComponent();
        }
    }

    /// <summary>
    /// Writes one bold label cell. Its element sequences are the given number plus 0, 100 and 200,
    /// so callers must pass numbers whose offsets stay clear of the other numbers in their
    /// fragment.
    /// </summary>
    private static void AddLabelCell(RenderTreeBuilder table, int sequence, string label)
    {
        table.OpenElement(sequence, "td");
        table.OpenElement(sequence + 100, "b");
        table.AddContent(sequence + 200, label);
        table.CloseElement();
        table.CloseElement();
    }

    /// <summary>
    /// Builds the grid items. Patient, add-patient button, date, time, duration and booking type
    /// are always present. The doctor, reason, resource, slot type and treatment series selects
    /// appear only when they have something to offer.
    /// </summary>
    private void BuildFields(RenderTreeBuilder fields)
    {
        fields.OpenComponent<MudItem>(0);
        fields.AddComponentParameter(1, "xs", 12);
        fields.AddComponentParameter(2, "md", 9);
        fields.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudAutocomplete<PatientDto>>(4);
            item.AddComponentParameter(5, "Label", L["Patient"].Value);
            item.AddComponentParameter(6, "Variant", Variant.Outlined);
            item.AddComponentParameter(7, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>)SearchPatients);
            // A null patient is shown as an empty string, so clearing the selection does not
            // throw.
            item.AddComponentParameter(8, "ToStringFunc", (Func<PatientDto, string>)(p => p?.Name ?? ""));
            item.AddComponentParameter(9, "ResetValueOnEmptyText", true);
            item.AddComponentParameter(10, "CoerceText", false);
            item.AddComponentParameter(11, "Required", true);
            item.AddComponentParameter(12, "RequiredError", L["PatientIsRequired"].Value);
            item.AddComponentParameter(13, "Value", _selectedPatient);
            // A real change of patient empties the series list and clears the chosen series before
            // reloading, so a series belonging to the previous patient cannot be saved. Clearing
            // the field to null follows the same path, and `LoadPatientTreatmentSeries` then
            // returns at once.
            item.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, async value =>
            {
                // Picking the same patient again keeps the chosen treatment series.
                if (value?.Id == _selectedPatient?.Id) return;
                _selectedPatient = value;
                _treatmentSeriesList = [];
                Model.TreatmentSeriesId = null;
                await LoadPatientTreatmentSeries();
            }));
            item.AddComponentParameter(15, "ItemTemplate", (RenderFragment<PatientDto>)(patient => row =>
            {
                row.OpenComponent<MudText>(16);
                row.AddComponentParameter(17, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenElement(18, "b");
                    text.AddContent(19, patient.Code);
                    text.CloseElement();
                    text.AddContent(20, " - ");
                    text.AddContent(21, patient.Name);
                    text.OpenComponent<MudText>(22);
                    text.AddComponentParameter(23, "Typo", Typo.caption);
                    text.AddComponentParameter(24, "ChildContent", (RenderFragment)(phone =>
                    {
                        phone.OpenElement(25, "bdi");
                        phone.AddAttribute(26, "dir", "ltr");
                        phone.AddContent(27, patient.Phone01);
                        phone.CloseElement();
                    }));
                    text.CloseComponent();
                }));
                row.CloseComponent();
            }));
            item.CloseComponent();
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudItem>(28);
        fields.AddComponentParameter(29, "xs", 12);
        fields.AddComponentParameter(30, "md", 3);
        fields.AddComponentParameter(31, "Class", "d-flex align-center");
        fields.AddComponentParameter(32, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(33);
            item.AddComponentParameter(34, "Variant", Variant.Outlined);
            item.AddComponentParameter(35, "FullWidth", true);
            item.AddComponentParameter(36, "StartIcon", AddPatientIcon);
            // Leaves this form for the new-patient page and passes along the slot the user has
            // filled in so far.
            item.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewPatient));
            item.AddComponentParameter(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, L["AddNewPatient"].Value)));
            item.CloseComponent();
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudItem>(40);
        fields.AddComponentParameter(41, "xs", 12);
        fields.AddComponentParameter(42, "sm", 4);
        fields.AddComponentParameter(43, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudDatePicker>(44);
            item.AddComponentParameter(45, "Label", L["BookingDate"].Value);
            item.AddComponentParameter(46, "Variant", Variant.Outlined);
            item.AddComponentParameter(47, "Required", true);
            item.AddComponentParameter(48, "RequiredError", L["Required"].Value);
            item.AddComponentParameter(49, "DateFormat", "dd/MM/yyyy");
            // The picker offers no dates before today.
            item.AddComponentParameter(50, "MinDate", (DateTime?)DateTime.Today);
            item.AddComponentParameter(51, "Date", _bookingDate);
            item.AddComponentParameter(52, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _bookingDate = value));
            item.CloseComponent();
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudItem>(53);
        fields.AddComponentParameter(54, "xs", 12);
        fields.AddComponentParameter(55, "sm", 4);
        fields.AddComponentParameter(56, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTimePicker>(57);
            item.AddComponentParameter(58, "Variant", Variant.Outlined);
            item.AddComponentParameter(59, "Label", L["TimeOptional"].Value);
            // The time is optional; `Save` turns a missing time into a booking with no
            // `StartDate`.
            item.AddComponentParameter(60, "Time", _bookingTime);
            item.AddComponentParameter(61, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => _bookingTime = value));
            item.CloseComponent();
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudItem>(62);
        fields.AddComponentParameter(63, "xs", 12);
        fields.AddComponentParameter(64, "sm", 4);
        fields.AddComponentParameter(65, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudNumericField<int?>>(66);
            item.AddComponentParameter(67, "Variant", Variant.Outlined);
            item.AddComponentParameter(68, "Label", L["DurationMinutes"].Value);
            // The duration limits run from 5 to 480 minutes, and the field may also be left empty,
            // which leaves `DurationMinutes` null.
            item.AddComponentParameter(69, "Min", (int?)5);
            item.AddComponentParameter(70, "Max", (int?)480);
            item.AddComponentParameter(71, "Value", Model.DurationMinutes);
            item.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => Model.DurationMinutes = value));
            item.CloseComponent();
        }));
        fields.CloseComponent();

        // `DoctorsHere` is re-evaluated on each access, here and in the options loop below,
        // against the current `Model.BranchId` and `Model.DoctorEmployeeId`.
        if (DoctorsHere.Any())
        {
            fields.OpenComponent<MudItem>(73);
            fields.AddComponentParameter(74, "xs", 12);
            fields.AddComponentParameter(75, "sm", 6);
            fields.AddComponentParameter(76, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<Guid?>>(77);
                item.AddComponentParameter(78, "Label", L["Doctor"].Value);
                item.AddComponentParameter(79, "Variant", Variant.Outlined);
                item.AddComponentParameter(80, "Clearable", true);
                item.AddComponentParameter(81, "Value", Model.DoctorEmployeeId);
                item.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => Model.DoctorEmployeeId = value));
                item.AddComponentParameter(83, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var doctor in DoctorsHere)
                    {
                        options.OpenComponent<MudSelectItem<Guid?>>(84);
                        options.AddComponentParameter(85, "Value", (Guid?)doctor.Id);
                        options.AddComponentParameter(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, doctor.Name)));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            fields.CloseComponent();
        }

        fields.OpenComponent<MudItem>(88);
        fields.AddComponentParameter(89, "xs", 12);
        fields.AddComponentParameter(90, "sm", 6);
        fields.AddComponentParameter(91, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<int>>(92);
            item.AddComponentParameter(93, "Label", L["BookingType"].Value);
            item.AddComponentParameter(94, "Variant", Variant.Outlined);
            item.AddComponentParameter(95, "Value", Model.BookingType);
            item.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.BookingType = value));
            item.AddComponentParameter(97, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var (value, key) in BookingTypes)
                {
                    options.OpenComponent<MudSelectItem<int>>(98);
                    options.AddComponentParameter(99, "Value", value);
                    options.AddComponentParameter(100, "ChildContent", (RenderFragment)(text => text.AddContent(101, L[key].Value)));
                    options.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        fields.CloseComponent();

        // Hidden for good once `SearchServices` has failed with a non-cancellation exception.
        if (_priceListAvailable)
        {
            fields.OpenComponent<MudItem>(102);
            fields.AddComponentParameter(103, "xs", 12);
            fields.AddComponentParameter(104, "sm", 6);
            fields.AddComponentParameter(105, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAutocomplete<MedicalServiceDto>>(106);
                item.AddComponentParameter(107, "Label", L["VisitReason"].Value);
                item.AddComponentParameter(108, "Value", _reason);
                item.AddComponentParameter(109, "Variant", Variant.Outlined);
                item.AddComponentParameter(110, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<MedicalServiceDto>>>)SearchServices);
                item.AddComponentParameter(111, "ToStringFunc", (Func<MedicalServiceDto, string>)ServiceName);
                // Choosing a reason also writes `SlotType` and possibly `DurationMinutes` into the
                // model; see `OnReasonChosen`.
                item.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<MedicalServiceDto>(this, OnReasonChosen));
                item.AddComponentParameter(113, "Clearable", true);
                item.AddComponentParameter(114, "ResetValueOnEmptyText", true);
                item.AddComponentParameter(115, "CoerceText", false);
                item.CloseComponent();
            }));
            fields.CloseComponent();
        }

        if (_resources.Any())
        {
            fields.OpenComponent<MudItem>(116);
            fields.AddComponentParameter(117, "xs", 12);
            fields.AddComponentParameter(118, "sm", 6);
            fields.AddComponentParameter(119, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<Guid?>>(120);
                item.AddComponentParameter(121, "Variant", Variant.Outlined);
                // The label reads "Chair" only when every resource has Type 1; one resource of any
                // other type switches it to "Resource".
                item.AddComponentParameter(122, "Label", _resources.All(r => r.Type == 1) ? L["Chair"].Value : L["Resource"].Value);
                item.AddComponentParameter(123, "Clearable", true);
                item.AddComponentParameter(124, "Value", Model.ResourceId);
                item.AddComponentParameter(125, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => Model.ResourceId = value));
                item.AddComponentParameter(126, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var resource in _resources)
                    {
                        options.OpenComponent<MudSelectItem<Guid?>>(127);
                        options.AddComponentParameter(128, "Value", (Guid?)resource.Id);
                        options.AddComponentParameter(129, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(130, resource.Name);
                            // The localized type name is appended only when the list mixes types
                            // and the resource has a `TypeName`. With types {1, 1} no suffix is
                            // shown; with types {1, 2} each entry gets one.
                            if (_resources.Any(r => r.Type != resource.Type) && resource.TypeName != null)
                            {
                                text.OpenElement(131, "span");
                                text.AddContent(132, $"({L[resource.TypeName].Value})");
                                text.CloseElement();
                            }
                        }));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            fields.CloseComponent();
        }

        if (_slotTypes.Any())
        {
            fields.OpenComponent<MudItem>(133);
            fields.AddComponentParameter(134, "xs", 12);
            fields.AddComponentParameter(135, "sm", 6);
            fields.AddComponentParameter(136, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<string>>(137);
                item.AddComponentParameter(138, "Variant", Variant.Outlined);
                item.AddComponentParameter(139, "Label", L["SlotType"].Value);
                item.AddComponentParameter(140, "Clearable", true);
                item.AddComponentParameter(141, "Value", Model.SlotType);
                item.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.SlotType = value));
                item.AddComponentParameter(143, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var slot in _slotTypes)
                    {
                        options.OpenComponent<MudSelectItem<string>>(144);
                        options.AddComponentParameter(145, "Value", slot.Name);
                        options.AddComponentParameter(146, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(147, $"{slot.Name} ({slot.DurationMinutes} {L["Minutes"].Value})")));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            fields.CloseComponent();
        }

        // Shown only for a selected patient who has at least one series kept by
        // `LoadPatientTreatmentSeries`.
        if (_selectedPatient is not null && _treatmentSeriesList.Any())
        {
            fields.OpenComponent<MudItem>(148);
            fields.AddComponentParameter(149, "xs", 12);
            fields.AddComponentParameter(150, "sm", 6);
            fields.AddComponentParameter(151, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<Guid?>>(152);
                item.AddComponentParameter(153, "Variant", Variant.Outlined);
                item.AddComponentParameter(154, "Label", L["TreatmentSeries"].Value);
                item.AddComponentParameter(155, "Clearable", true);
                item.AddComponentParameter(156, "Value", Model.TreatmentSeriesId);
                item.AddComponentParameter(157, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => Model.TreatmentSeriesId = value));
                item.AddComponentParameter(158, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var series in _treatmentSeriesList)
                    {
                        options.OpenComponent<MudSelectItem<Guid?>>(159);
                        options.AddComponentParameter(160, "Value", (Guid?)series.Id);
                        options.AddComponentParameter(161, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(162, $"{series.Name} ({series.CompletedSessions}/{series.TotalSessions})")));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            fields.CloseComponent();
        }
    }

    /// <summary>
    /// Cancel only raises `OnCancelled`. The Confirmed switch writes straight into the model, and
    /// the save button reflects validity, saving state and pending conflicts.
    /// </summary>
    private void BuildActions(RenderTreeBuilder actions)
    {
        actions.OpenComponent<MudButton>(0);
        actions.AddComponentParameter(1, "Variant", Variant.Outlined);
        actions.AddComponentParameter(2, "Color", Color.Default);
        actions.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        actions.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, L["Cancel"].Value)));
        actions.CloseComponent();

        actions.OpenComponent<MudSpacer>(6);
        actions.CloseComponent();

        actions.OpenComponent<MudSwitch<bool?>>(7);
        actions.AddComponentParameter(8, "Label", L["Confirmed"].Value);
        actions.AddComponentParameter(9, "Color", Color.Primary);
        actions.AddComponentParameter(10, "Value", Model.Confirmed);
        actions.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => Model.Confirmed = value));
        actions.CloseComponent();

        if (_selectedPatient is null)
        {
            actions.OpenComponent<MudText>(12);
            actions.AddComponentParameter(13, "Typo", Typo.caption);
            actions.AddComponentParameter(14, "Class", "mud-text-secondary");
            actions.AddComponentParameter(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, L["ChoosePatientToSave"].Value)));
            actions.CloseComponent();
        }

        actions.OpenComponent<MudButton>(17);
        actions.AddComponentParameter(18, "Variant", Variant.Filled);
        actions.AddComponentParameter(19, "Color", Color.Primary);
        actions.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // Save stays disabled while the form is invalid, while a save is already running, or while
        // no patient is selected.
        actions.AddComponentParameter(21, "Disabled", !_isValid || _isSaving || _selectedPatient is null);
        actions.AddComponentParameter(22, "ChildContent", (RenderFragment)(button =>
        {
            if (_isSaving)
            {
                button.OpenComponent<MudProgressCircular>(23);
                button.AddComponentParameter(24, "Size", Size.Small);
                button.AddComponentParameter(25, "Indeterminate", true);
                button.AddComponentParameter(26, "Class", "me-2");
                button.CloseComponent();
            }

            // After a save attempt has found conflicts, the same button becomes "book anyway";
            // clicking it calls `Save` again with those conflicts in `_conflicts`.
            button.AddContent(27, _conflicts.Count > 0 ? L["BookAnyway"].Value : L["SaveBooking"].Value);
        }));
        actions.CloseComponent();
    }

    /// <summary>
    /// Used as the autocomplete's text function; a null service shows as empty text.
    /// </summary>
    private static string ServiceName(MedicalServiceDto? service) => service?.Name ?? string.Empty;

    /// <summary>
    /// The active clinicians for the doctor picker — all active employees
    /// when none is marked as a clinician.
    /// </summary>
    private async Task LoadDoctorsAsync()
    {
        // If the response is not a sequence of `EmployeeDto`, or is null, the result is an empty
        // list. With 5 active employees of whom 2 are clinicians, the picker gets those 2; with no
        // clinicians it gets all 5.
        var result = await Gate.RunAsync(() => EmployeeService.GetActiveEmployeesAsync());
        var all = (result.Response as IEnumerable<EmployeeDto>)?.ToList() ?? [];
        _doctors = all.Any(e => e.IsClinician)
            ? all.Where(e => e.IsClinician).ToList()
            : all;
    }

    private async Task<IEnumerable<MedicalServiceDto>> SearchServices(
        string? value, CancellationToken token)
    {
        try
        {
            // The catalog service is resolved on every search; when it is not registered the
            // search simply returns nothing.
            var service = Services.GetService<ValmeRex.Services.Interfaces.IMedicalServicesService>();
            if (service is null) return [];
            // Blank text lists the active services, any other text searches. Either way at most 30
            // results reach the dropdown.
            var result = string.IsNullOrWhiteSpace(value)
                ? await service.GetActiveServicesAsync(token)
                : await service.SearchServicesAsync(value, token);
            return (result.Response ?? [])
                .Take(30);
        }
        catch (OperationCanceledException)
        {
            // A cancelled search returns nothing and, unlike other failures, leaves the reason
            // picker available.
            return [];
        }
        catch (Exception)
        {
            // The service catalog may be absent or unreachable. That must never
            // take the booking down: once this fails the reason picker is
            // hidden for the whole form.
            _priceListAvailable = false;
            return [];
        }
    }

    /// <summary>
    /// Picking the visit reason also fills the appointment type (the
    /// booking's SlotType) and, when the service has one, its duration.
    /// </summary>
    private void OnReasonChosen(MedicalServiceDto? service)
    {
        // Clearing the reason also clears `SlotType`, but keeps the current duration. A service
        // with 45 minutes sets the duration to 45; one without a duration leaves it unchanged.
        _reason = service;
        Model.SlotType = service?.Name;
        if (service?.DurationMinutes is { } minutes) Model.DurationMinutes = minutes;
    }

    /// <summary>
    /// Edit mode depends only on whether a `BookingId` parameter was given, not on whether the
    /// booking could be loaded.
    /// </summary>
    private bool IsEditMode => BookingId.HasValue;

    /// <summary>
    /// The doctors who work at this booking's branch; the current doctor
    /// always stays visible so editing a booking never hides its value.
    /// </summary>
    private IEnumerable<EmployeeDto> DoctorsHere => _doctors
        .Where(d =>
            EmployeeBranches.WorksAt(d.BranchIds, Model.BranchId)
            || d.Id == Model.DoctorEmployeeId);

    /// <summary>The shell's branch context, if one is registered.</summary>
    private ValmeRex.Shared.UI.Services.BranchSelection? Branch
        => Services.GetService<ValmeRex.Shared.UI.Services.BranchSelection>();

    /// <summary>
    /// Shows the branch of the booking; if that branch is not found among the listed branches, it
    /// shows the main branch instead. It is null when no branch service is registered or it has no
    /// branches.
    /// </summary>
    private string? BranchName
    {
        get
        {
            var branch = Branch;
            if (branch is null || !branch.HasBranches) return null;
            var row = branch.Branches.FirstOrDefault(b => b.Id == Model.BranchId)
                ?? branch.Branches.FirstOrDefault(b => b.IsMainBranch);
            return row?.Name;
        }
    }

    /// <summary>
    /// Resources and doctors are loaded before the model is filled, so the selects already have
    /// their options when they first render with preselected or stored values.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadResources();
        await LoadDoctorsAsync();

        if (IsEditMode)
        {
            await LoadBooking();
        }
        else
        {
            // New bookings start out confirmed.
            Model.Confirmed = true;
            // The clinic's default slot length is used only when it is positive; a missing
            // profile, a missing value or zero leaves the duration empty.
            Model.DurationMinutes = Session.ClinicProfile?.DefaultSlotDurationMinutes is > 0 and var minutes
                ? minutes
                : null;
            Model.ResourceId = PreselectedResourceId;
            Model.DoctorEmployeeId = PreselectedDoctorId;
            if (PreselectedType is { } preselectedType) Model.BookingType = preselectedType;
            // The branch list is loaded before `SelectedBranchId` is read, so a new booking takes
            // the branch currently selected in the shell.
            if (Branch is { } branch)
            {
                await branch.EnsureLoadedAsync();
                Model.BranchId = branch.SelectedBranchId;
            }

            if (PreselectedStart is { } start)
            {
                _bookingDate = start.Date;
                // `Ticks > 0` separates a real time of day from midnight, which is treated as "no
                // time chosen".
                _bookingTime = start.TimeOfDay is { Ticks: > 0 } span ? span : null;
            }

            if (PreselectedPatientId.HasValue)
            {
                // If the lookup fails or returns no patient, the form simply opens with no patient
                // selected.
                var patientResult = await Gate.RunAsync(() => PatientService.GetPatientByIdAsync(PreselectedPatientId.Value));
                if (patientResult.Valid && patientResult.Response is not null)
                {
                    _selectedPatient = patientResult.Response;
                    // Requests one validation after rendering, so the preselected patient is
                    // checked against the form's rules without the user touching the field.
                    _validatePreselection = true;
                    await LoadPatientTreatmentSeries();
                }
            }
        }

        // Set even when the loads above returned nothing, so the guard is enabled in every case
        // once initialization ends.
        _loaded = true;
    }

    /// <summary>
    /// The form state outside the model that the unsaved-changes guard watches.
    /// </summary>
    private object WatchedState() =>
        new { PatientId = _selectedPatient?.Id, _bookingDate, _bookingTime, ReasonId = _reason?.Id };

    /// <summary>
    /// Runs only while a preselection validation is pending and the form reference exists. On the
    /// first render it just asks for another render; on the next render it clears the flag and
    /// validates, so validation happens once, one render later.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_validatePreselection || _form is null) return;
        if (firstRender)
        {
            StateHasChanged();
            return;
        }

        _validatePreselection = false;
        await _form.Validate();
    }

    private async Task LoadResources()
    {
        // Only a valid, non-null response replaces `_resources`; otherwise the list stays empty
        // and the resource select is hidden.
        var result = await Gate.RunAsync(() => ResourceService.GetActiveResourcesAsync());
        if (result.Valid && result.Response != null)
        {
            // The branch list is loaded before filtering. Without a `BranchSelection` service
            // every resource is kept, because the `?? true` makes the filter pass.
            if (Branch is { } branchSelection) await branchSelection.EnsureLoadedAsync();
            _resources = result.Response.Where(r => Branch?.Includes(r.BranchId) ?? true).ToList();
        }
    }

    private async Task LoadPatientTreatmentSeries()
    {
        if (_selectedPatient is null) return;
        // Does nothing without a selected patient; otherwise it replaces the list with that
        // patient's series.
        var result = await Gate.RunAsync(() => TreatmentSeriesService.GetSeriesByPatientAsync(_selectedPatient.Id));
        if (result.Valid && result.Response != null)
            _treatmentSeriesList = result.Response.Where(s => s.Status == 0).ToList();
    }

    private async Task LoadBooking()
    {
        // Returns early without a `BookingId`, so calling it outside edit mode leaves the form
        // untouched.
        if (!BookingId.HasValue) return;

        var result = await Gate.RunAsync(() => BookingService.GetBookingByIdAsync(BookingId.Value));
        if (result.Valid && result.Response != null)
        {
            var b = result.Response;
            // Builds a fresh model from the stored booking field by field; `AllowOverlap` is not
            // copied, and `Save` sets it before every create or update.
            Model = new BookingCreateUpdateDto
            {
                Id = b.Id,
                PatientId = b.PatientId,
                Date = b.Date,
                StartDate = b.StartDate,
                EndDate = b.EndDate,
                Confirmed = b.Confirmed,
                BookingType = b.BookingType,
                DurationMinutes = b.DurationMinutes,
                ResourceId = b.ResourceId,
                DoctorEmployeeId = b.DoctorEmployeeId,
                BranchId = b.BranchId,
                TreatmentSeriesId = b.TreatmentSeriesId,
                SlotType = b.SlotType
            };
            _reason = string.IsNullOrEmpty(b.SlotType) ? null : new MedicalServiceDto { Name = b.SlotType };
            _bookingDate = b.Date;
            // A booking without `StartDate` opens with an empty time picker.
            _bookingTime = b.StartDate?.TimeOfDay;

            if (b.PatientId.HasValue)
            {
                var patientResult = await Gate.RunAsync(() => PatientService.GetPatientByIdAsync(b.PatientId.Value));
                // A valid lookup with a null response leaves no patient selected, and
                // `LoadPatientTreatmentSeries` then returns at once.
                if (patientResult.Valid)
                {
                    _selectedPatient = patientResult.Response;
                    await LoadPatientTreatmentSeries();
                }
            }
        }
    }

    /// <summary>
    /// Blank text lists all patients, other text runs a search. A null response becomes an empty
    /// list, so the autocomplete always gets a sequence.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string? searchTerm, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return (await PatientService.GetAllPatientsAsync(token)).Response ?? [];
        return (await PatientService.SearchPatientsAsync(searchTerm, token)).Response ?? [];
    }

    private void AddNewPatient()
    {
        // Go to the new-patient page carrying the slot context so the booking
        // can be made right after the patient is registered.
        var query = new Dictionary<string, object?>
        {
            ["book"] = true,
            ["start"] = (_bookingDate?.Date + (_bookingTime ?? TimeSpan.Zero))?.ToString("s"),
            ["resourceId"] = Model.ResourceId,
            ["doctorId"] = Model.DoctorEmployeeId
        };
        // The guard is marked clean before navigating, so the pending form state is not counted as
        // unsaved edits on the way out.
        _guard?.MarkClean();
        // `GetUriWithQueryParameters` leaves out parameters whose value is null, so an unset
        // resource or doctor adds nothing to the URL.
        NavigationManager.NavigateTo(
            NavigationManager.GetUriWithQueryParameters("/patients/new", query));
    }

    private async Task Save()
    {
        // Validation runs first, so the `_isValid` checked next reflects the current field values;
        // without a form reference the last known validity is used.
        if (_form is not null) await _form.Validate();
        if (!_isValid || _selectedPatient is null) return;

        _isSaving = true;
        try
        {
            Model.PatientId = _selectedPatient.Id;
            // The stored date falls back to today, and a picked time of 10:15 makes `StartDate`
            // that date at 10:15.
            Model.Date = _bookingDate ?? DateTime.Today;
            Model.StartDate = _bookingTime is { } pickedTime ? Model.Date.Add(pickedTime) : null;

            // "Book anyway" saves again with the form as it is. Conflicts are
            // re-checked first; the overlap is allowed only when the very same
            // conflicting bookings are still the ones shown.
            var checkedSlot = _conflicts.Count > 0;
            // The check runs on every save attempt, including "book anyway". If the check itself
            // comes back not valid, the save goes ahead without any conflict list.
            var precheck = await BookingService.CheckConflictsAsync(Model);
            if (precheck.Valid)
            {
                var rivals = precheck.Response ?? [];
                // The save stops when new conflicts appear on a first attempt, or when the set of
                // conflicting booking ids has changed since they were shown. With {A, B} shown and
                // {A, B} found again, the save proceeds with overlap allowed; with {A, C} found,
                // the list is replaced and the user must confirm again.
                if (rivals.Count > 0
                    && (!checkedSlot
                        || !rivals.Select(c => c.BookingId).ToHashSet()
                            .SetEquals(_conflicts.Select(c => c.BookingId))))
                {
                    _conflicts = rivals;
                    // Returning here still runs the finally block, so the button leaves its saving
                    // state and now shows the new conflicts.
                    return;
                }
            }

            // Overlap is requested only when conflicts were already on screen before this click.
            Model.AllowOverlap = checkedSlot;
            var result = IsEditMode
                ? await BookingService.UpdateBookingAsync(Model)
                : await BookingService.CreateBookingAsync(Model);

            if (result.Valid && result.Response != null)
            {
                _conflicts = [];
                // The success message is formatted with the saved booking's number.
                Snackbar.Add(string.Format(
                    IsEditMode ? L["BookingUpdatedSuccess"] : L["BookingCreatedSuccess"],
                    result.Response.Number), Severity.Success);
                _guard?.MarkClean();
                await OnSaved.InvokeAsync(result.Response);
            }
            else
            {
                // On a rejected save, the conflict list and the model stay as they are so the user
                // can retry.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        finally
        {
            // Reset in finally, so an exception or an early return cannot leave the button
            // disabled.
            _isSaving = false;
        }
    }

    /// <summary>
    /// Only notifies the parent; the form's state and the guard are left for the parent to handle.
    /// </summary>
    private async Task Cancel()
    {
        await OnCancelled.InvokeAsync();
    }
}
