/*
 * Drives a clinical examination form for one booking: it loads the booking, its patient, the
 * prescription templates and, outside Hybrid, the investigation catalog, then renders tabs for
 * examination notes, diagnoses, prescriptions, an optional patient chart, an optional dental chart
 * and investigations. All editable input goes into one ExaminationCreateUpdateDto, except
 * diagnoses, which stay in a separate list until save copies their ids into it. Saving creates the
 * examination, marks the booking examined, links the visit's dental procedures, releases the
 * unsaved-changes guard and raises OnSaved. SaveAndNext and SaveAndPrint both run that same save
 * and then navigate back unless a host handles OnSaved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Clinical;
using ValmeRex.Shared.UI.Components.Dental;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Components.Examination
{
    /// <summary>
    /// Renders its whole UI in BuildRenderTree with RenderTreeBuilder calls, so every region is a
    /// RenderFragment method rather than markup; each fragment reads the form's fields when it
    /// runs, so a re-render reflects the current state.
    /// </summary>
    public class ExaminationForm : ComponentBase
    {
        /// <summary>
        /// Zero-based position of the Prescriptions panel among the MudTabs children; it only holds
        /// because TabPanels always emits Examination, Diagnoses and Prescriptions first, ahead of
        /// the conditional tabs. Reordering panels means updating this value.
        /// </summary>
        private const int PrescriptionsTabIndex = 2;

        /// <summary>
        /// The icon constants are raw SVG markup strings handed to MudBlazor's Icon and StartIcon
        /// parameters; they hold no behaviour.
        /// </summary>
        private const string HistoryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>";
        private const string ExaminationIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M16,15h-3v3h-2v-3H8v-2h3v-3h2v3h3V15z\"/></g></g>";
        private const string DiagnosesIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-1.99.9-1.99 2L3 19c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-1 11h-4v4h-4v-4H6v-4h4V6h4v4h4v4z\"/>";
        private const string PrescriptionsIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><rect height=\"2\" width=\"12\" x=\"6\" y=\"3\"/><path d=\"M17,6H7C5.9,6,5,6.9,5,8v11c0,1.1,0.9,2,2,2h10c1.1,0,2-0.9,2-2V8C19,6.9,18.1,6,17,6z M16,15h-2.5v2.5h-3V15H8v-3h2.5 V9.5h3V12H16V15z\"/></g></g>";
        private const string TemplateIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,10H3v2h11V10z M14,6H3v2h11V6z M18,14v-4h-2v4h-4v2h4v4h2v-4h4v-2H18z M3,16h7v-2H3V16z\"/></g>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string ChartIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm0 4c1.66 0 3 1.34 3 3s-1.34 3-3 3-3-1.34-3-3 1.34-3 3-3zm6 12H6v-1.4c0-2 4-3.1 6-3.1s6 1.1 6 3.1V19z\"/>";
        private const string DentalIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M10.5,13H8v-3h2.5V7.5h3V10H16v3h-2.5v2.5h-3V13z M12,2L4,5v6.09c0,5.05,3.41,9.76,8,10.91c4.59-1.15,8-5.86,8-10.91V5L12,2 z\"/>";
        private const string InvestigationsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19.8,18.4L14,10.67V6.5l1.35-1.69C15.61,4.48,15.38,4,14.96,4H9.04C8.62,4,8.39,4.48,8.65,4.81L10,6.5v4.17L4.2,18.4 C3.71,19.06,4.18,20,5,20h14C19.82,20,20.29,19.06,19.8,18.4z\"/></g>";
        private const string RemoveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Injected services; the form calls each of them only from its own handlers and never
        /// disposes them.
        /// </summary>
        [Inject] private AppSessionState Session { get; set; }
        [Inject] private HostMode HostMode { get; set; }
        [Inject] private IStringLocalizer<AppStrings> L { get; set; }
        [Inject] private BackNavigation Back { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IPrescriptionTemplateService PrescriptionTemplateService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IReportPrintService ReportPrintService { get; set; }
        [Inject] private ILookupService LookupService { get; set; }
        [Inject] private IPatientService PatientService { get; set; }
        [Inject] private IDentalChartService DentalService { get; set; }
        [Inject] private IBookingService BookingService { get; set; }
        [Inject] private IExaminationService ExaminationService { get; set; }

        /// <summary>
        /// Single object that every input writes into and that CreateExaminationAsync receives;
        /// LoadBooking fills its booking, patient and employee ids.
        /// </summary>
        private ExaminationCreateUpdateDto Model { get; set; } = new ExaminationCreateUpdateDto();

        /// <summary>
        /// Stays null when there is no BookingId or the lookup fails; nearly every render branch
        /// keys off it, and a null value reduces the form to a "select a booking" prompt.
        /// </summary>
        private BookingDto _booking;
        /// <summary>
        /// Loaded only when the booking carries a patient id and the lookup succeeds; it gates the
        /// age display, the history link and the dental chart tab.
        /// </summary>
        private PatientDto _patient;
        /// <summary>
        /// True for the whole duration of SaveExamination; it disables both save buttons and swaps
        /// their content for a spinner.
        /// </summary>
        private bool _isSaving;
        private UnsavedChangesGuard _guard;
        /// <summary>
        /// Set only at the end of OnInitializedAsync; together with _booking and
        /// _specialtyFieldsReady it decides when the unsaved-changes guard is enabled.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Flipped once by OnSpecialtyFieldsReady; until then the guard stays disabled so loading
        /// the specialty fields cannot count as user edits.
        /// </summary>
        private bool _specialtyFieldsReady;
        /// <summary>
        /// Component reference captured in ExaminationPanel; SaveExamination checks its IsReady
        /// before sending anything.
        /// </summary>
        private SpecialtyExaminationFields _specialtyFields;
        private PatientAlertBanner _alertBanner;
        /// <summary>
        /// Row the prescription editor should focus next; the editor writes it back through
        /// RowToFocusChanged once handled.
        /// </summary>
        private PrescriptionCreateDto _prescriptionToFocus;
        /// <summary>
        /// Kept outside Model while editing; SaveExamination copies the ids into
        /// Model.DiagnosisIds, and WatchedState exposes them to the guard.
        /// </summary>
        private List<DiagnosisDto> _selectedDiagnoses = new List<DiagnosisDto>();
        private IEnumerable<MedicalInvestigationDto> _investigations = Array.Empty<MedicalInvestigationDto>();
        /// <summary>
        /// Procedure ids for this visit, handed to the dental chart panel by reference; the form
        /// itself only reads it when linking and clears it after a successful link.
        /// </summary>
        private readonly List<Guid> _visitDentalWork = new List<Guid>();
        private IReadOnlyList<PrescriptionTemplateDto> _prescriptionTemplates = Array.Empty<PrescriptionTemplateDto>();

        /// <summary>Booking being examined.</summary>
        [Parameter] public Guid? BookingId { get; set; }

        /// <summary>Fires with the saved examination. Hosts that supply this manage their own
        /// navigation; without handlers the form navigates back itself.</summary>
        [Parameter] public EventCallback<ExaminationDto> OnSaved { get; set; }

        /// <summary>Fires on Cancel. Back-navigation fallback when unhandled.</summary>
        [Parameter] public EventCallback OnCancelled { get; set; }

        /// <summary>
        /// Refreshes the hard-stop / caution banner. Fired when the allergies card in the chart changes.
        /// </summary>
        private Task RefreshAlertsAsync() => _alertBanner?.RefreshAsync() ?? Task.CompletedTask;

        /// <summary>
        /// Loads reference data in sequence and only then sets _loaded, so the guard cannot be
        /// enabled before the booking is known. Each load is awaited in turn; an exception in any
        /// of them leaves _loaded false.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // No investigation catalog in Hybrid; the Investigations tab is hidden there as well.
            if (!HostMode.IsHybrid)
            {
                // Outside Hybrid only; in Hybrid _investigations keeps its empty default and the
                // Investigations tab is not rendered.
                await LoadInvestigations();
            }
            await LoadPrescriptionTemplatesAsync();
            // Without a BookingId the form renders only the prompt to pick a booking.
            if (BookingId.HasValue)
            {
                await LoadBooking();
            }

            _loaded = true;
        }

        /// <summary>
        /// Callback from SpecialtyExaminationFields; only the first call does anything, so repeated
        /// Ready events cannot reset a form the clinician has already edited.
        /// </summary>
        private void OnSpecialtyFieldsReady()
        {
            if (_specialtyFieldsReady)
            {
                return;
            }

            // Setting this also flips the guard's Enabled on the next render, because CardContent
            // passes it into the guard's Enabled parameter.
            _specialtyFieldsReady = true;
            // The form's reference data is loaded: from here on only the clinician's clinical input dirties
            // the form.
            _guard?.MarkClean();
        }

        /// <summary>
        /// Links the procedures recorded on the patient's visit to the newly-saved examination
        /// in a single call.
        /// </summary>
        private async Task LinkDentalWorkAsync(Guid examinationId)
        {
            // Nothing recorded on the dental chart means no service call at all.
            if (_visitDentalWork.Count == 0)
            {
                return;
            }

            try
            {
                // ToList hands the service a separate list, so clearing _visitDentalWork
                // afterwards does not touch the argument that was sent.
                var result = await DentalService.LinkProceduresToExaminationAsync(examinationId, _visitDentalWork.ToList());
                if (result.Valid)
                {
                    // Cleared only on success, so after a failed link the ids are still held.
                    _visitDentalWork.Clear();
                }
                // Saved fine; the dental link failed. Say so instead of failing silently — the booking
                // is already marked examined, so this is the one place the user learns the link didn't land.
                else
                {
                    Snackbar.Add(result.GetErrorMessage(), Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                // Exceptions surface as warnings, not errors, because the examination itself has
                // already been saved by this point.
                Snackbar.Add(ex.Message, Severity.Warning);
            }
        }

        /// <summary>
        /// Extra state for the guard to compare beyond Model: diagnoses are not written into Model
        /// until save, so without this selecting or removing a diagnosis would not dirty the form.
        /// Returning ids rather than DTOs keeps the comparison on identity only.
        /// </summary>
        private object WatchedState() => _selectedDiagnoses.Select(d => d.Id).ToList();

        private async Task LoadInvestigations()
        {
            // Replaces the catalog wholesale; whatever the service returns is used as is by the
            // select lists and InvestigationName.
            var investigations = await LookupService.GetMedicalInvestigationsAsync();
            _investigations = investigations;
        }

        private async Task LoadBooking()
        {
            // Guards direct calls; OnInitializedAsync already checks BookingId before calling.
            if (!BookingId.HasValue)
            {
                return;
            }

            var bookingResult = await BookingService.GetBookingByIdAsync(BookingId.Value);
            // A failed or empty booking lookup leaves _booking null and Model without ids, which
            // keeps the form in its prompt state.
            if (bookingResult.Valid && bookingResult.Response != null)
            {
                _booking = bookingResult.Response;
                // Copies the ids the save needs into Model; the patient id may be null here, and
                // the examination is still posted with it.
                Model.BookingId = _booking.Id;
                Model.PatientId = _booking.PatientId;
                Model.EmployeeId = _booking.DoctorEmployeeId;

                // A booking without a patient still renders the form, but with no age, no chart
                // tab, no dental tab and no alert banner.
                if (_booking.PatientId.HasValue)
                {
                    var patientResult = await PatientService.GetPatientByIdAsync(_booking.PatientId.Value);
                    // A failed patient lookup is silent: _patient stays null and only the features
                    // that depend on it disappear.
                    if (patientResult.Valid)
                    {
                        _patient = patientResult.Response;
                    }
                }
            }
        }

        /// <summary>
        /// True only when a user is signed in and their roles contain "Administrator"; a null
        /// CurrentUser yields null, and the == true comparison turns that into false.
        /// </summary>
        private bool CanManageSharedTemplates => Session.CurrentUser?.Roles.Contains("Administrator") == true;

        /// <summary>
        /// Counts only rows with a chosen medication, so blank rows are ignored; with three rows of
        /// which one is blank the Prescriptions badge shows 2, and zero disables "Save as
        /// template".
        /// </summary>
        private int EnteredPrescriptionCount => Model.Prescriptions.Count(p => p.MedicationId.HasValue);

        /// <summary>
        /// Entering the Prescriptions tab lands on a ready-to-fill row (blank ones are reused, never
        /// stacked), focused except on mobile. A clean form takes the resulting state as the clean
        /// baseline, so the added row doesn't warn as unsaved work.
        /// </summary>
        private void OnActiveTabChanged(int index)
        {
            // Only the Prescriptions tab does anything; switching to any other tab leaves the
            // model untouched.
            if (index != PrescriptionsTabIndex)
            {
                return;
            }

            // Cleanliness is read before the row is added, because adding a blank row would itself
            // mark the form dirty. A null guard gives null == false, which is false, so no
            // MarkClean is attempted.
            var clean = _guard?.IsDirty == false;
            // Returns an existing blank row where one exists, so repeated visits to the tab do not
            // stack empty rows.
            var row = PrescriptionRowsEditor.GetOrAddBlank(Model.Prescriptions);
            if (clean)
            {
                // Re-baselines only a form that was already clean; a dirty form keeps its dirty
                // state and the existing unsaved-changes warning.
                _guard.MarkClean();
            }

            // On mobile no focus target is set, so entering the tab does not move focus; the row
            // is still added.
            if (!HostMode.IsMobile)
            {
                _prescriptionToFocus = row;
            }
        }

        // The "+ Add medication" button.
        private void AddPrescription() => _prescriptionToFocus = PrescriptionRowsEditor.GetOrAddBlank(Model.Prescriptions);

        /// <summary>
        /// Loads the templates visible to the current user, or with a null id when nobody is signed
        /// in.
        /// </summary>
        private async Task LoadPrescriptionTemplatesAsync()
        {
            var result = await PrescriptionTemplateService.GetTemplatesAsync(Session.CurrentUser?.Id);
            // A null Response, as on failure, becomes an empty list so the editor always receives
            // a non-null collection; service errors are not shown.
            _prescriptionTemplates = result.Response ?? new List<PrescriptionTemplateDto>();
        }

        private async Task SaveAsTemplateAsync()
        {
            // The dialog receives the same administrator flag that is later passed to
            // SaveTemplateAsync.
            var parameters = new DialogParameters { ["CanManageShared"] = CanManageSharedTemplates };
            var dialog = await DialogService.ShowAsync<SavePrescriptionTemplateDialog>(L["SaveAsTemplate"], parameters);
            var dialogResult = await dialog.Result;
            // Cancel, a closed dialog or data of any other type ends the operation with no
            // message.
            if (dialogResult == null || dialogResult.Canceled || dialogResult.Data is not PrescriptionTemplateDto template)
            {
                return;
            }

            // Builds template items only from rows with a chosen medication; the Where filter is
            // what makes the null-forgiving Value access hold. The row order of
            // Model.Prescriptions is kept.
            template.Items = Model.Prescriptions
                .Where(p => p.MedicationId.HasValue)
                .Select(p => new PrescriptionTemplateItemDto
                {
                    MedicationId = p.MedicationId!.Value,
                    MedicationUsageId = p.MedicationUsageId,
                    Duration = p.Duration,
                    Notes = p.Notes
                })
                .ToList();

            var result = await PrescriptionTemplateService.SaveTemplateAsync(template, Session.CurrentUser?.Id, CanManageSharedTemplates);
            if (!result.Valid)
            {
                // Server messages go through L.ServerMessage, and the template list is left
                // unchanged on failure.
                Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
                return;
            }

            Snackbar.Add(L["TemplateSaved"], Severity.Success);
            // Reloads the list after a successful save so the prescription editor's template
            // picker includes the new template on the next render.
            await LoadPrescriptionTemplatesAsync();
        }

        private void AddInvestigation()
        {
            // Adds an empty row whose InvestigationId keeps its default value until the user picks
            // one from the select.
            Model.Investigations.Add(new InvestigationCreateDto());
        }

        // MudSelect<Guid> ToStringFunc — resolves the selected investigation's name for display.
        // Returns null when the id is not in the catalog.
        private string InvestigationName(Guid id)
            => _investigations.FirstOrDefault(i => i.Id == id)?.Name;

        private void RemoveInvestigation(InvestigationCreateDto investigation)
        {
            // Called from the row's remove button with the row's own object, so the exact instance
            // rendered is the one taken out of the list.
            Model.Investigations.Remove(investigation);
        }

        private void ViewPatientHistory()
        {
            // The history button renders whenever a booking exists, but the click navigates only
            // once the patient record has loaded.
            if (_patient != null)
            {
                NavigationManager.NavigateTo($"/patients/{_patient.Id}/history");
            }
        }

        private Task Cancel()
        {
            // A host that handles OnCancelled owns navigation; otherwise Back.GoBackAsync is
            // called with "/bookings" as its route argument.
            return OnCancelled.HasDelegate ? OnCancelled.InvokeAsync() : Back.GoBackAsync("/bookings");
        }

        private async Task LeaveAfterSave()
        {
            // OnSaved has already been raised inside SaveExamination, so this only supplies
            // navigation when no host is listening.
            if (!OnSaved.HasDelegate)
            {
                await Back.ReturnToAsync("/bookings");
            }
        }

        // ───────────────────────────────────────────────────────────
        // Save. One saver with two continuations: SaveAndNext leaves right after the save;
        // SaveAndPrint first prints the just-saved examination, then leaves.
        // ───────────────────────────────────────────────────────────
        private async Task<ExaminationDto> SaveExamination()
        {
            // Refuses to save while the specialty fields are missing or not ready; returning null
            // makes both save continuations stop without leaving the page.
            if (_specialtyFields?.IsReady != true)
            {
                return null;
            }
            // Set before the first await so the re-render triggered by the button's event shows
            // the spinner and disables both buttons.
            _isSaving = true;
            try
            {
                // Stamps local machine time at the moment of saving, not when the form was opened.
                Model.Date = DateTime.Now;
                // The only point where the selected diagnoses enter the DTO.
                Model.DiagnosisIds = _selectedDiagnoses.Select(d => d.Id).ToList();
                // In Hybrid, online-only relationships are preserved on save.
                Model.PreserveOnlineOnlyRelationships = HostMode.IsHybrid;

                // Only a valid result with a non-null response counts as saved; anything else
                // falls through to the error snackbar.
                var result = await ExaminationService.CreateExaminationAsync(Model);
                if (result.Valid && result.Response != null)
                {
                    // Mark booking as examined
                    if (_booking != null)
                    {
                        // Runs only after the examination exists, so a failed create never marks
                        // the booking examined.
                        await BookingService.MarkAsExaminedAsync(_booking.Id);
                    }

                    // Link this visit's procedures to the examination.
                    await LinkDentalWorkAsync(result.Response.Id);

                    // From here the order matters: the guard is released before OnSaved runs, so a
                    // host that navigates inside its handler is not blocked by the unsaved-changes
                    // prompt.
                    Snackbar.Add(L["ExaminationSavedSuccessfully"], Severity.Success);
                    // Saved: release the unsaved-changes guard before leaving (navigation happens in the caller).
                    _guard?.MarkClean();
                    await OnSaved.InvokeAsync(result.Response);
                    return result.Response;
                }

                // Failure keeps the user on the form with all input intact.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
            catch (Exception ex)
            {
                // Uses the localized format string with the exception message as its argument.
                Snackbar.Add(L["ErrorSavingExamination", ex.Message], Severity.Error);
            }
            finally
            {
                // Runs on every path, including early returns from the try block, so the buttons
                // always come back.
                _isSaving = false;
            }

            return null;
        }

        private async Task SaveAndNext()
        {
            // A null result means nothing was saved, so the form stays open.
            if (await SaveExamination() != null)
            {
                await LeaveAfterSave();
            }
        }

        private async Task SaveAndPrint()
        {
            // Printing is attempted only for an examination that was just saved, using its new id.
            var saved = await SaveExamination();
            if (saved == null)
            {
                return;
            }

            try
            {
                // No printer id is passed.
                var result = await ReportPrintService.PrintAsync("Prescription", saved.Id);
                if (!result.Valid)
                {
                    // Shows the first server error, or the localized PrintFailed text when the
                    // error list is empty.
                    Snackbar.Add(L.ServerMessage(result.Errors.FirstOrDefault() ?? L["PrintFailed"]), Severity.Error);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add(L.ServerMessage(ex.Message), Severity.Error);
            }

            // Reached whether printing succeeded or failed; the examination is already saved, so a
            // print problem does not keep the user on the form.
            await LeaveAfterSave();
        }

        // ───────────────────────────────────────────────────────────
        // Markup
        // ───────────────────────────────────────────────────────────
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per call site so the renderer can diff frames;
            // conditional blocks keep their own numbers rather than shifting the ones that follow.
            builder.OpenComponent<MudCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(0);
                card.AddAttribute(1, "CardHeaderContent", HeaderContent());
                card.AddAttribute(2, "CardHeaderActions", HeaderActions());
                card.CloseComponent();

                card.OpenComponent<MudCardContent>(3);
                card.AddAttribute(4, "ChildContent", CardContent());
                card.CloseComponent();

                // Cancel and save actions appear only when a booking is loaded; without one there
                // is nothing to save.
                if (_booking != null)
                {
                    card.OpenComponent<MudCardActions>(5);
                    card.AddAttribute(6, "Class", "gap-2");
                    card.AddAttribute(7, "ChildContent", CardActions());
                    card.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static helper that wraps plain text as a ChildContent fragment.
        /// </summary>
        private static RenderFragment TextContent(string text) => builder => builder.AddContent(0, text);

        private RenderFragment HeaderContent() => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h5);
            builder.AddAttribute(2, "ChildContent", TextContent(L["PatientExamination"]));
            builder.CloseComponent();

            // The title always shows; the patient line needs a loaded booking.
            if (_booking == null)
            {
                return;
            }

            builder.OpenComponent<MudText>(3);
            builder.AddAttribute(4, "Typo", Typo.subtitle1);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(line =>
            {
                line.OpenComponent<MudChip<string>>(0);
                line.AddAttribute(1, "Size", (Size?)Size.Small);
                line.AddAttribute(2, "Color", (Color?)Color.Primary);
                line.AddAttribute(3, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, _booking.PatientCode)));
                line.CloseComponent();
                line.AddContent(4, " ");
                line.AddContent(5, _booking.PatientName);
                // Age is shown only once the patient record loaded; PatientCode and PatientName
                // come from the booking itself.
                if (_patient != null)
                {
                    line.OpenElement(6, "span");
                    line.AddAttribute(7, "class", "ms-2");
                    line.AddContent(8, "(");
                    // The localized YearsOld string is a format string with the age as its
                    // argument.
                    line.AddContent(9, string.Format((string)L["YearsOld"], _patient.Age));
                    line.AddContent(10, ")");
                    line.CloseElement();
                }
            }));
            builder.CloseComponent();
        };

        private RenderFragment HeaderActions() => builder =>
        {
            // Without a booking there is no history to link to, so the actions slot stays empty.
            if (_booking == null)
            {
                return;
            }

            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Outlined);
            builder.AddAttribute(2, "StartIcon", HistoryIcon);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewPatientHistory));
            builder.AddAttribute(4, "ChildContent", TextContent(L["HistoryBtn"]));
            builder.CloseComponent();
        };

        private RenderFragment CardContent() => builder =>
        {
            // The guard is rendered even without a booking, but stays disabled until data has
            // loaded, a booking exists and the specialty fields have reported ready. It watches
            // Model plus the diagnosis ids from WatchedState.
            builder.OpenComponent<UnsavedChangesGuard>(0);
            builder.AddAttribute(1, "Model", (object)Model);
            builder.AddAttribute(2, "Watch", new Func<object>(WatchedState));
            builder.AddAttribute(3, "Enabled", _loaded && _booking != null && _specialtyFieldsReady);
            // Stores the guard instance that OnSpecialtyFieldsReady, OnActiveTabChanged and
            // SaveExamination call MarkClean on; until the first render it is null, which those
            // calls tolerate through null-conditional access.
            builder.AddComponentReferenceCapture(4, value => _guard = (UnsavedChangesGuard)value);
            builder.CloseComponent();

            // No booking: show the prompt and a link to the bookings list, then stop, so no tabs
            // are built.
            if (_booking == null)
            {
                builder.OpenComponent<MudAlert>(5);
                builder.AddAttribute(6, "Severity", Severity.Info);
                builder.AddAttribute(7, "Class", "mb-4");
                builder.AddAttribute(8, "ChildContent", TextContent(L["PleaseSelectBookingToStartExamination"]));
                builder.CloseComponent();

                builder.OpenComponent<MudButton>(9);
                builder.AddAttribute(10, "Variant", Variant.Filled);
                builder.AddAttribute(11, "Color", Color.Primary);
                builder.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/bookings")));
                builder.AddAttribute(13, "ChildContent", TextContent(L["GoToAppointments"]));
                builder.CloseComponent();
                return;
            }

            // The alert banner needs a patient id; its captured reference is what
            // RefreshAlertsAsync refreshes when the allergies card changes.
            if (_booking.PatientId is Guid patientId)
            {
                builder.OpenComponent<PatientAlertBanner>(14);
                builder.AddAttribute(15, "PatientId", patientId);
                builder.AddComponentReferenceCapture(16, value => _alertBanner = (PatientAlertBanner)value);
                builder.CloseComponent();
            }

            builder.OpenComponent<MudTabs>(17);
            builder.AddAttribute(18, "Elevation", 2);
            builder.AddAttribute(19, "Rounded", true);
            builder.AddAttribute(20, "ApplyEffectsToContainer", true);
            builder.AddAttribute(21, "TabPanelsClass", "pa-4");
            // Tab changes go to OnActiveTabChanged, which compares the index against
            // PrescriptionsTabIndex.
            builder.AddAttribute(22, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, OnActiveTabChanged));
            builder.AddAttribute(23, "ChildContent", TabPanels());
            builder.CloseComponent();
        };

        private RenderFragment TabPanels() => builder =>
        {
            // The first three panels are unconditional and must stay in this order for
            // PrescriptionsTabIndex to point at Prescriptions.
            builder.OpenComponent<MudTabPanel>(0);
            builder.AddAttribute(1, "Text", (string)L["ExaminationTab"]);
            builder.AddAttribute(2, "Icon", ExaminationIcon);
            builder.AddAttribute(3, "ChildContent", ExaminationPanel());
            builder.CloseComponent();

            builder.OpenComponent<MudTabPanel>(4);
            builder.AddAttribute(5, "Text", (string)L["DiagnosesTab"]);
            builder.AddAttribute(6, "Icon", DiagnosesIcon);
            // A null badge hides it, so the count appears only when at least one diagnosis is
            // selected.
            builder.AddAttribute(7, "BadgeData", _selectedDiagnoses.Count > 0 ? (object)_selectedDiagnoses.Count : null);
            builder.AddAttribute(8, "BadgeColor", Color.Primary);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<DiagnosisSelector>(0);
                panel.AddAttribute(1, "SelectedDiagnoses", _selectedDiagnoses);
                // The selector hands back a list that replaces _selectedDiagnoses, which the badge
                // and WatchedState read on the next render.
                panel.AddAttribute(2, "SelectedDiagnosesChanged", EventCallback.Factory.Create<List<DiagnosisDto>>(this, value => { _selectedDiagnoses = value; }));
                panel.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTabPanel>(10);
            builder.AddAttribute(11, "Text", (string)L["PrescriptionsTab"]);
            builder.AddAttribute(12, "Icon", PrescriptionsIcon);
            // Same hide-at-zero rule as the diagnoses badge, counting only rows with a medication.
            builder.AddAttribute(13, "BadgeData", EnteredPrescriptionCount > 0 ? (object)EnteredPrescriptionCount : null);
            builder.AddAttribute(14, "BadgeColor", Color.Primary);
            builder.AddAttribute(15, "ChildContent", PrescriptionsPanel());
            builder.CloseComponent();

            // Conditional tabs come after the fixed ones so their presence or absence never shifts
            // the Prescriptions index.
            if (_booking.PatientId is Guid chartPatientId)
            {
                builder.OpenComponent<MudTabPanel>(16);
                builder.AddAttribute(17, "Text", (string)L["PatientChart"]);
                builder.AddAttribute(18, "Icon", ChartIcon);
                builder.AddAttribute(19, "ChildContent", ChartPanel(chartPatientId));
                builder.CloseComponent();
            }

            // Needs both the loaded patient record and the DentalChart module being enabled for
            // the session.
            if (_patient != null && Session.IsModuleEnabled("DentalChart"))
            {
                builder.OpenComponent<MudTabPanel>(20);
                builder.AddAttribute(21, "Text", (string)L["DentalChart"]);
                builder.AddAttribute(22, "Icon", DentalIcon);
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<DentalChartPanel>(0);
                    panel.AddAttribute(1, "Patient", _patient);
                    // Passes the list instance itself; LinkDentalWorkAsync later reads this same
                    // list after the examination is saved.
                    panel.AddAttribute(2, "VisitProcedureIds", _visitDentalWork);
                    panel.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Matches OnInitializedAsync: the catalog is not loaded in Hybrid, so the tab is not
            // offered there.
            if (!HostMode.IsHybrid)
            {
                builder.OpenComponent<MudTabPanel>(24);
                builder.AddAttribute(25, "Text", (string)L["Investigations"]);
                builder.AddAttribute(26, "Icon", InvestigationsIcon);
                builder.AddAttribute(27, "BadgeData", Model.Investigations.Count > 0 ? (object)Model.Investigations.Count : null);
                builder.AddAttribute(28, "BadgeColor", Color.Primary);
                builder.AddAttribute(29, "ChildContent", InvestigationsPanel());
                builder.CloseComponent();
            }
        };

        private RenderFragment ExaminationPanel() => builder =>
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Spacing", 4);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                // The specialty fields edit the same Model instance directly; their Ready callback
                // and captured reference feed the guard's enabling and the save check.
                stack.OpenComponent<SpecialtyExaminationFields>(0);
                stack.AddAttribute(1, "Dto", Model);
                stack.AddAttribute(2, "Ready", EventCallback.Factory.Create(this, OnSpecialtyFieldsReady));
                stack.AddComponentReferenceCapture(3, value => _specialtyFields = (SpecialtyExaminationFields)value);
                stack.CloseComponent();

                stack.OpenComponent<MudPaper>(4);
                stack.AddAttribute(5, "Class", "pa-4");
                stack.AddAttribute(6, "Elevation", 2);
                stack.AddAttribute(7, "ChildContent", ClinicalNotesSection());
                stack.CloseComponent();

                stack.OpenComponent<MudPaper>(8);
                stack.AddAttribute(9, "Class", "pa-4");
                stack.AddAttribute(10, "Elevation", 2);
                stack.AddAttribute(11, "ChildContent", FollowUpSection());
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        };

        private RenderFragment ClinicalNotesSection() => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.subtitle1);
            builder.AddAttribute(2, "Class", "mb-2");
            builder.AddAttribute(3, "ChildContent", TextContent(L["ClinicalNotes"]));
            builder.CloseComponent();

            // The wrapper div carries a valueless data-snippets attribute around the positive-data
            // text field, with a SnippetExpander rendered right after it.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "data-snippets");
            builder.OpenComponent<MudTextField<string>>(6);
            builder.AddAttribute(7, "Label", (string)L["PositiveClinicalDataSymptoms"]);
            builder.AddAttribute(8, "Lines", 3);
            builder.AddAttribute(9, "Variant", Variant.Outlined);
            builder.AddAttribute(10, "Value", Model.PositiveData);
            // Writes straight into Model, which the guard watches for changes.
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.PositiveData = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<SnippetExpander>(12);
            builder.CloseComponent();
        };

        private RenderFragment FollowUpSection() => builder =>
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.subtitle1);
            builder.AddAttribute(2, "Class", "mb-2");
            builder.AddAttribute(3, "ChildContent", TextContent(L["FollowUpSection"]));
            builder.CloseComponent();

            builder.OpenComponent<MudGrid>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddAttribute(1, "xs", 12);
                grid.AddAttribute(2, "sm", 4);
                grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<int>>(0);
                    item.AddAttribute(1, "Variant", Variant.Outlined);
                    item.AddAttribute(2, "Label", (string)L["FollowUpInDays"]);
                    // The field's bounds are 0 to 365 days.
                    item.AddAttribute(3, "Min", 0);
                    item.AddAttribute(4, "Max", 365);
                    item.AddAttribute(5, "Value", Model.FollowUpPeriod);
                    item.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { Model.FollowUpPeriod = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(4);
                grid.AddAttribute(5, "xs", 12);
                grid.AddAttribute(6, "sm", 8);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    // Zero means no follow-up, so no date is shown.
                    if (Model.FollowUpPeriod <= 0)
                    {
                        return;
                    }

                    item.OpenComponent<MudAlert>(0);
                    item.AddAttribute(1, "Severity", Severity.Info);
                    item.AddAttribute(2, "Dense", true);
                    item.AddAttribute(3, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.AddContent(0, (string)L["FollowUpDate"]);
                        alert.AddContent(1, ": ");
                        alert.OpenElement(2, "strong");
                        // Adds the period to today's date and formats it with the "D" long-date
                        // pattern of the current culture; a period of 7 shows the date one week
                        // from today.
                        alert.AddContent(3, DateTime.Today.AddDays(Model.FollowUpPeriod).ToString("D"));
                        alert.CloseElement();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        };

        private RenderFragment PrescriptionsPanel() => builder =>
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Class", "pa-4");
            builder.AddAttribute(2, "Elevation", 2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(0, "div");
                paper.AddAttribute(1, "class", "d-flex justify-space-between align-center mb-3");

                paper.OpenComponent<MudText>(2);
                paper.AddAttribute(3, "Typo", Typo.subtitle1);
                paper.AddAttribute(4, "ChildContent", TextContent(L["Prescriptions"]));
                paper.CloseComponent();

                paper.OpenElement(5, "div");
                paper.AddAttribute(6, "class", "d-flex gap-2");

                paper.OpenComponent<MudButton>(7);
                paper.AddAttribute(8, "Variant", Variant.Text);
                paper.AddAttribute(9, "Color", Color.Primary);
                paper.AddAttribute(10, "StartIcon", TemplateIcon);
                paper.AddAttribute(11, "Size", Size.Small);
                // Disabled until at least one row has a medication, so an empty template cannot be
                // saved.
                paper.AddAttribute(12, "Disabled", EnteredPrescriptionCount == 0);
                paper.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsTemplateAsync));
                paper.AddAttribute(14, "ChildContent", TextContent(L["SaveAsTemplate"]));
                paper.CloseComponent();

                paper.OpenComponent<MudButton>(15);
                paper.AddAttribute(16, "Variant", Variant.Outlined);
                paper.AddAttribute(17, "Color", Color.Primary);
                paper.AddAttribute(18, "StartIcon", AddIcon);
                paper.AddAttribute(19, "Size", Size.Small);
                // Unlike entering the tab, this button sets the focus target regardless of host
                // mode.
                paper.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPrescription));
                paper.AddAttribute(21, "ChildContent", TextContent(L["AddMedication"]));
                paper.CloseComponent();

                paper.CloseElement();
                paper.CloseElement();

                // The editor appears only once a row exists; otherwise the empty-state alert is
                // shown.
                if (Model.Prescriptions.Any())
                {
                    paper.OpenComponent<PrescriptionRowsEditor>(22);
                    paper.AddAttribute(23, "Prescriptions", Model.Prescriptions);
                    paper.AddAttribute(24, "Templates", _prescriptionTemplates);
                    paper.AddAttribute(25, "PatientId", _booking.PatientId);
                    // The editor's Changed callback re-renders the form so the prescription badge
                    // and the template button state follow edits made inside it.
                    paper.AddAttribute(26, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
                    paper.AddAttribute(27, "RowToFocus", _prescriptionToFocus);
                    // Lets the editor clear or move the focus target after applying it.
                    paper.AddAttribute(28, "RowToFocusChanged", EventCallback.Factory.Create<PrescriptionCreateDto>(this, value => { _prescriptionToFocus = value; }));
                    paper.CloseComponent();
                }
                else
                {
                    paper.OpenComponent<MudAlert>(29);
                    paper.AddAttribute(30, "Severity", Severity.Info);
                    paper.AddAttribute(31, "Dense", true);
                    paper.AddAttribute(32, "ChildContent", TextContent(L["NoMedicationsAdded"]));
                    paper.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        private RenderFragment ChartPanel(Guid patientId) => builder =>
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Spacing", 4);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<PatientAllergiesCard>(0);
                stack.AddAttribute(1, "PatientId", patientId);
                // Allergy edits refresh the patient alert banner, because the banner's hard-stop
                // and caution content depends on allergies.
                stack.AddAttribute(2, "Changed", EventCallback.Factory.Create(this, RefreshAlertsAsync));
                stack.CloseComponent();

                stack.OpenComponent<PatientProblemListCard>(3);
                stack.AddAttribute(4, "PatientId", patientId);
                stack.CloseComponent();

                stack.OpenComponent<PatientVaccinationsCard>(5);
                stack.AddAttribute(6, "PatientId", patientId);
                stack.CloseComponent();

                stack.OpenComponent<PatientVitalsCard>(7);
                stack.AddAttribute(8, "PatientId", patientId);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        };

        private RenderFragment InvestigationsPanel() => builder =>
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Class", "pa-4");
            builder.AddAttribute(2, "Elevation", 2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(0, "div");
                paper.AddAttribute(1, "class", "d-flex justify-space-between align-center mb-3");

                paper.OpenComponent<MudText>(2);
                paper.AddAttribute(3, "Typo", Typo.subtitle1);
                paper.AddAttribute(4, "ChildContent", TextContent(L["MedicalInvestigations"]));
                paper.CloseComponent();

                paper.OpenComponent<MudButton>(5);
                paper.AddAttribute(6, "Variant", Variant.Outlined);
                paper.AddAttribute(7, "Color", Color.Primary);
                paper.AddAttribute(8, "StartIcon", AddIcon);
                paper.AddAttribute(9, "Size", Size.Small);
                paper.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddInvestigation));
                paper.AddAttribute(11, "ChildContent", TextContent(L["AddInvestigation"]));
                paper.CloseComponent();

                paper.CloseElement();

                // Each investigation row is rendered from the same DTO instance stored in Model,
                // so edits and removal act on that instance.
                if (Model.Investigations.Any())
                {
                    foreach (var investigation in Model.Investigations)
                    {
                        paper.OpenComponent<MudPaper>(12);
                        paper.AddAttribute(13, "Class", "pa-3 mb-2");
                        paper.AddAttribute(14, "Elevation", 1);
                        paper.AddAttribute(15, "ChildContent", InvestigationRow(investigation));
                        paper.CloseComponent();
                    }
                }
                else
                {
                    paper.OpenComponent<MudAlert>(16);
                    paper.AddAttribute(17, "Severity", Severity.Info);
                    paper.AddAttribute(18, "Dense", true);
                    paper.AddAttribute(19, "ChildContent", TextContent(L["NoInvestigationsAdded"]));
                    paper.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        private RenderFragment InvestigationRow(InvestigationCreateDto investigation) => builder =>
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddAttribute(1, "xs", 12);
                grid.AddAttribute(2, "sm", 5);
                grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    // The select writes the chosen id straight into the row's DTO; ToStringFunc
                    // resolves the displayed name from the catalog.
                    item.OpenComponent<MudSelect<Guid>>(0);
                    item.AddAttribute(1, "Variant", Variant.Outlined);
                    item.AddAttribute(2, "Label", (string)L["Investigation"]);
                    item.AddAttribute(3, "ToStringFunc", new Func<Guid, string>(InvestigationName));
                    item.AddAttribute(4, "Margin", Margin.Dense);
                    item.AddAttribute(5, "Value", investigation.InvestigationId);
                    item.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { investigation.InvestigationId = value; }));
                    item.AddAttribute(7, "ChildContent", (RenderFragment)(select =>
                    {
                        // Options come from the loaded catalog; in Hybrid it is empty, though that
                        // tab is not rendered there.
                        foreach (var inv in _investigations)
                        {
                            select.OpenComponent<MudSelectItem<Guid>>(0);
                            select.AddAttribute(1, "Value", inv.Id);
                            select.AddAttribute(2, "ChildContent", TextContent(inv.Name));
                            select.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(4);
                grid.AddAttribute(5, "xs", 10);
                grid.AddAttribute(6, "sm", 6);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddAttribute(1, "Variant", Variant.Outlined);
                    item.AddAttribute(2, "Label", (string)L["Notes"]);
                    item.AddAttribute(3, "Margin", Margin.Dense);
                    item.AddAttribute(4, "Value", investigation.Notes);
                    item.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { investigation.Notes = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(8);
                grid.AddAttribute(9, "xs", 2);
                grid.AddAttribute(10, "sm", 1);
                grid.AddAttribute(11, "Class", "d-flex align-center justify-end");
                grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudIconButton>(0);
                    item.AddAttribute(1, "Icon", RemoveIcon);
                    item.AddAttribute(2, "Color", Color.Error);
                    item.AddAttribute(3, "Size", Size.Small);
                    // The closure captures this row's DTO, so the button removes exactly the row
                    // it sits in.
                    item.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveInvestigation(investigation)));
                    item.AddAttribute(5, "title", (string)L["Remove"]);
                    item.AddAttribute(6, "aria-label", (string)L["Remove"]);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        };

        private RenderFragment CardActions() => builder =>
        {
            // Cancel stays clickable during a save; only the two save buttons are disabled.
            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Variant", Variant.Outlined);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(3, "ChildContent", TextContent(L["Cancel"]));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(4);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(5);
            builder.AddAttribute(6, "Variant", Variant.Filled);
            builder.AddAttribute(7, "Color", Color.Secondary);
            builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAndNext));
            // Both save buttons share _isSaving, so one save in flight blocks the other.
            builder.AddAttribute(9, "Disabled", _isSaving);
            builder.AddAttribute(10, "ChildContent", SaveButtonContent(L["SaveAndNext"]));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(11);
            builder.AddAttribute(12, "Variant", Variant.Filled);
            builder.AddAttribute(13, "Color", Color.Primary);
            builder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAndPrint));
            builder.AddAttribute(15, "Disabled", _isSaving);
            builder.AddAttribute(16, "ChildContent", SaveButtonContent(L["SaveAndPrint"]));
            builder.CloseComponent();
        };

        private RenderFragment SaveButtonContent(string text) => builder =>
        {
            // While saving, a small indeterminate spinner is drawn before the button's label; the
            // text itself stays the same.
            if (_isSaving)
            {
                builder.OpenComponent<MudProgressCircular>(0);
                builder.AddAttribute(1, "Size", Size.Small);
                builder.AddAttribute(2, "Indeterminate", true);
                builder.AddAttribute(3, "Class", "me-2");
                builder.CloseComponent();
            }
            builder.AddContent(4, text);
        };
    }
}
