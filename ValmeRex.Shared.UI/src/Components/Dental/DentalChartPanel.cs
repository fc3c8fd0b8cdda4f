/*
 * Renders a three-tab dental workspace for one patient: a tooth chart with a per-tooth editor and
 * procedure list, treatment plans, and the full procedure history, all built by hand through
 * RenderTreeBuilder. When parameters change, it resolves the patient, picks a dentition from the
 * patient's age, reads the summary, tooth records and procedures through Gate, then derives the
 * planned totals and the unbilled count locally. Selecting a tooth copies its stored record into
 * edit buffers, and surface clicks go either to those buffers or to an open new-procedure draft.
 * Saving, completing and deleting report their outcome in a snackbar and, on success, reload the
 * whole chart rather than patching the lists locally. In visit mode, procedures created or
 * completed before the examination has an id are collected in the parent's VisitProcedureIds list.
 */
global using Microsoft.AspNetCore.Components;
global using ValmeRex.Services.DTOs;
global using MudBlazor;
using ValmeRex.Data.Models;
using ValmeRex.Services.Dental;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Dental;

/// <summary>
/// The doctor's odontogram workbench, embedded in the examination (visit or
/// patient profile) — the tooth map with its condition summary and surface
/// editing, the treatment-planning tab, and the procedure history.
/// Stateless apart from its own view state: parents pass in the patient;
/// this loads the chart and owns save / bill actions and their toasts.
/// </summary>
public partial class DentalChartPanel : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed as the MudTabPanel Icon of the tooth chart tab; MudBlazor icon
    /// parameters take raw SVG content as a string.
    /// </summary>
    private const string ToothChartIcon =
        "<g fill-rule=\"evenodd\"><path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 3v8h8V3H3zm6 6H5V5h4v4zm-6 4v8h8v-8H3zm6 6H5v-4h4v4zm4-16v8h8V3h-8zm6 6h-4V5h4v4zm-6 4v8h8v-8h-8zm6 6h-4v-4h4v4z\"/></g>";

    /// <summary>
    /// SVG markup used as the StartIcon of the bill-completed-work button in the chart toolbar.
    /// </summary>
    private const string BillIcon =
        "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>";

    /// <summary>
    /// SVG markup used as the icon of the treatment plans tab.
    /// </summary>
    private const string TreatmentPlansIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M14,2H6C4.9,2,4.01,2.9,4.01,4L4,20c0,1.1,0.89,2,1.99,2H18c1.1,0,2-0.9,2-2V8L14,2z M15,12h-4v1h3c0.55,0,1,0.45,1,1v3 c0,0.55-0.45,1-1,1h-1v1h-2v-1H9v-2h4v-1h-3c-0.55,0-1-0.45-1-1v-3c0-0.55,0.45-1,1-1h1V9h2v1h2V12z M13,8V3.5L17.5,8H13z\"/></g>";

    /// <summary>
    /// The patient whose data is currently loaded. OnParametersSetAsync compares its Id with the
    /// Patient parameter to decide whether a full reset and reload is needed. While it is null,
    /// BuildRenderTree renders nothing.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Set only in OnInitializedAsync and never cleared here. A hybrid host that starts without
    /// network therefore shows just the connection alert for the life of this instance, and all
    /// loading is skipped.
    /// </summary>
    private bool _offline;
    /// <summary>
    /// The ExaminationId the chart was last loaded for. It is updated at the end of
    /// OnParametersSetAsync, so a later change of the id alone triggers a reload.
    /// </summary>
    private Guid? _shownVisit;
    /// <summary>
    /// Server-computed counts of decayed and missing teeth. When it is null, the summary line in
    /// the toolbar is hidden.
    /// </summary>
    private DentalChartSummaryDto? _summary;

    /// <summary>
    /// Wraps the read calls made while loading. The write calls in the action handlers go to
    /// DentalService directly.
    /// </summary>
    [Inject] private CircuitDataGate Gate { get; set; } = default!;
    /// <summary>
    /// Used to resolve IClientConnectivity optionally: GetService returns null when nothing is
    /// registered, and the property pattern then treats the host as online.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private HostMode HostMode { get; set; } = default!;
    [Inject] private CurrencyFormatter Money { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = default!;
    [Inject] private IMedicalServicesService PriceList { get; set; } = default!;
    [Inject] private IDentalChartService DentalService { get; set; } = default!;

    /// <summary>The patient whose chart is shown.</summary>
    [Parameter, EditorRequired] public PatientDto Patient { get; set; } = null!;

    /// <summary>
    /// The examination ("Visit") context: the saved examination's id, or
    /// <see langword="null"/> when the visit is new or there is no visit.
    /// It only takes effect in visit mode (see <see cref="VisitProcedureIds"/>):
    /// procedures added here are tagged with it, completing an untagged
    /// procedure links it to the examination, and billing covers only the
    /// completed work of this examination. A change reloads the chart.
    /// </summary>
    [Parameter] public Guid? ExaminationId { get; set; }

    /// <summary>
    /// Optional two-way list of the procedures the doctor marks as
    /// happening at this visit; supplying it puts the panel in visit mode.
    /// While the examination is not saved yet, each procedure added here is
    /// added to it, and completing a procedure that is not tied to an
    /// examination also adds it. Null (the default) is the long-lived
    /// patient chart.
    /// </summary>
    [Parameter] public List<Guid>? VisitProcedureIds { get; set; }

    /// <summary>
    /// Records as returned by the service, looked up by ToothNumber through SelectedRecord. A tooth
    /// with no entry yields null, so saving it creates a new record.
    /// </summary>
    private List<ToothRecordDto> _toothRecords = [];
    /// <summary>
    /// Every procedure of the patient, in the order the service returned them. It feeds the history
    /// tab and the planned and unbilled counts.
    /// </summary>
    private List<DentalProcedureDto> _allProcedures = [];
    /// <summary>
    /// Active employees, loaded once at initialisation. They fill the Doctor choices in the
    /// procedure form and are passed to TreatmentPlanPanel. The list stays empty when offline or
    /// when the call returns no response.
    /// </summary>
    private List<EmployeeDto> _doctors = [];
    /// <summary>
    /// Set from the patient's age on a patient change and switchable from the toolbar. Here it is
    /// only passed to the Odontogram.
    /// </summary>
    private Dentition _dentition;

    // Tooth tray state.
    private string? _tooth;
    /// <summary>
    /// Edit buffers for the selected tooth. SelectTooth seeds them from the stored record, and only
    /// SaveToothRecord writes them back, so moving to another tooth discards unsaved edits.
    /// </summary>
    private ToothCondition _editCondition;
    private string? _editSurfaces;
    private string? _editNotes;
    /// <summary>
    /// Busy flag shared by tooth save, procedure save and billing. It disables their buttons while
    /// a request runs and is cleared in finally blocks, so an exception does not leave them
    /// disabled.
    /// </summary>
    private bool _isSaving;

    // Whole-chart summary.
    private int _plannedCount;
    private decimal _plannedTotal;
    /// <summary>
    /// Completed procedures not yet billed, limited to the BilledVisit examination when that is
    /// set. A value of zero hides the bill button.
    /// </summary>
    private int _unbilledCount;

    private TreatmentPlanPanel? _planPanel;
    // Procedure creation — opened by the tray's Add button.
    private DentalProcedureCreateDto? _newProcedure;
    /// <summary>
    /// Nullable because the date picker can be cleared; SaveProcedure falls back to today in that
    /// case. StartProcedure resets it for each new draft.
    /// </summary>
    private DateTime? _procDate = DateTime.Today;
    /// <summary>
    /// The price-list entry picked in the autocomplete, kept apart from the draft. If it is
    /// cleared, SaveProcedure removes MedicalServiceId while keeping the copied name and cost.
    /// </summary>
    private MedicalServiceDto? _procedureService;

    /// <summary>
    /// Visit mode depends only on whether the parent supplied the list, not on what it holds; an
    /// empty list still means visit mode.
    /// </summary>
    private bool InVisit => VisitProcedureIds is not null;

    /// <summary>
    /// Scope for billing and for the unbilled count. It is null outside visit mode, meaning all of
    /// the patient's completed work, and also null in visit mode while the examination has no id
    /// yet.
    /// </summary>
    private Guid? BilledVisit => InVisit ? ExaminationId : null;

    /// <summary>
    /// Display text for the autocomplete. Code X1 and name Filling give "X1 · Filling", a service
    /// without a code shows just its name, and null gives an empty string so a cleared field shows
    /// nothing.
    /// </summary>
    private static string ServiceLabel(MedicalServiceDto? s) =>
        s is null ? string.Empty :
        string.IsNullOrEmpty(s.Code) ? s.Name : s.Code + " · " + s.Name;

    /// <summary>
    /// A linear search run on each access. Because it reads _toothRecords directly, it reflects the
    /// latest reload without any extra bookkeeping.
    /// </summary>
    private ToothRecordDto? SelectedRecord =>
        _tooth is null ? null : _toothRecords.FirstOrDefault(r => r.ToothNumber == _tooth);

    /// <summary>
    /// Newest first by ProcedureDate. It is an empty list when no tooth is selected or the selected
    /// tooth has no record.
    /// </summary>
    private List<DentalProcedureDto> SelectedProcedures =>
        SelectedRecord?.Procedures.OrderByDescending(p => p.ProcedureDate).ToList() ?? [];

    /// <summary>
    /// Runs before the first OnParametersSetAsync, so _offline is already decided when the
    /// parameters are processed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Only hybrid hosts check connectivity. The pattern matches only a resolved service that
        // reports no network, so a missing service counts as online.
        _offline = HostMode.IsHybrid && Services.GetService<IClientConnectivity>() is { HasNetwork: false };
        if (_offline)
        {
            return;
        }

        // Doctors load once here, not per patient, because the call takes no patient argument.
        var resp = await Gate.RunAsync(() => EmployeeService.GetActiveEmployeesAsync());
        _doctors = resp.Response?.ToList() ?? [];
    }

    /// <summary>
    /// Blazor calls this after every parameter set from the parent, including re-renders with
    /// unchanged values. It compares the parameters with the loaded state so that unchanged
    /// parameters cause no refetch.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_offline)
        {
            return;
        }

        // Patients are compared by Id. A new PatientDto instance for the same patient does not
        // reload, while a different id resets the tray and dentition and reloads.
        if (_selectedPatient?.Id != Patient.Id)
        {
            await OnPatientSelected(Patient);
        }
        // The panel loads the chart once per visit: without this, a visit
        // that receives its examination id after the panel loaded would
        // lock in a stale cache.
        else if (ExaminationId != _shownVisit)
        {
            await LoadChartData();
        }

        // Recorded after either branch, including the first load through OnPatientSelected, so the
        // next call compares against the id the data was actually loaded with.
        _shownVisit = ExaminationId;
    }

    /// <summary>
    /// Search for the autocomplete: blank input lists active services, and any other text runs a
    /// search. An invalid result yields an empty sequence instead of throwing, and at most 30
    /// entries are returned; for example, 45 matches show the first 30.
    /// </summary>
    private async Task<IEnumerable<MedicalServiceDto>> SearchServices(string value, CancellationToken ct)
    {
        var result = string.IsNullOrWhiteSpace(value)
            ? await PriceList.GetActiveServicesAsync(ct)
            : await PriceList.SearchServicesAsync(value, ct);

        return result.Valid
            ? (result.Response ?? Array.Empty<MedicalServiceDto>()).Take(30)
            : Array.Empty<MedicalServiceDto>();
    }

    /// <summary>
    /// Full reset for a new patient. The selected tooth and any draft are dropped before reloading,
    /// so no tray state from the previous patient survives.
    /// </summary>
    private async Task OnPatientSelected(PatientDto patient)
    {
        _selectedPatient = patient;
        _tooth = null;
        _newProcedure = null;
        // The dentition follows the patient's age through DentalTeeth.ForAge; the toolbar buttons
        // can still switch it afterwards.
        _dentition = DentalTeeth.ForAge(patient.Age);
        await LoadChartData();
    }

    /// <summary>
    /// Reads the summary, tooth records and procedures in sequence for the current patient, then
    /// derives the toolbar figures. It runs on a patient change, on a visit id change, after each
    /// successful edit, and when TreatmentPlanPanel raises OnChartChanged.
    /// </summary>
    private async Task LoadChartData()
    {
        if (_selectedPatient is null)
        {
            return;
        }

        try
        {
            // Copied into a local so all three reads use the same patient even if _selectedPatient
            // is replaced while an await is pending.
            var patientId = _selectedPatient.Id;
            // A null Response sets _summary to null, which hides the summary line instead of
            // keeping the previous patient's figures.
            _summary = (await Gate.RunAsync(() => DentalService.GetChartSummaryAsync(patientId))).Response;

            var records = await Gate.RunAsync(() => DentalService.GetToothRecordsAsync(patientId));
            // A missing Response becomes an empty list rather than leaving the old records in
            // place.
            _toothRecords = records.Response?.ToList() ?? [];

            var procedures = await Gate.RunAsync(() => DentalService.GetProceduresByPatientAsync(patientId));
            _allProcedures = procedures.Response?.ToList() ?? [];

            // Planned and InProgress both count as outstanding work. For example, costs 100
            // Planned, 50 InProgress and 80 Completed give a count of 2 and a total of 150.
            var planned = _allProcedures
                .Where(p => p.Status is DentalProcedureStatus.Planned or DentalProcedureStatus.InProgress)
                .ToList();
            _plannedCount = planned.Count;
            _plannedTotal = planned.Sum(p => p.Cost);
            // Uses BilledVisit, the same scope that BillCompletedWork sends to the service. For
            // example, in visit mode with a saved examination E, a completed unbilled procedure
            // from another examination is not counted.
            _unbilledCount = _allProcedures.Count(p =>
                p.Status == DentalProcedureStatus.Completed && !p.IsBilled &&
                (BilledVisit is null || p.ExaminationId == BilledVisit));
        }
        catch (Exception ex)
        {
            // Any exception during the reads becomes an error toast. Lists assigned before the
            // failure keep their new values, and later ones keep their old ones.
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Switches the tray to a tooth and closes any open procedure draft. A tooth without a record
    /// starts from the enum's default condition, with no surfaces or notes.
    /// </summary>
    private void SelectTooth(string tooth)
    {
        _tooth = tooth;
        _newProcedure = null;
        var record = SelectedRecord;
        _editCondition = record?.Condition ?? default;
        _editSurfaces = record?.AffectedSurfaces;
        _editNotes = record?.Notes;
    }

    /// <summary>
    /// A click on another tooth's surface only selects that tooth and does not toggle anything. On
    /// the selected tooth, the click toggles the open draft's surfaces if there is a draft,
    /// otherwise the tooth record's surfaces.
    /// </summary>
    private void OnSurfaceClicked((string Tooth, char Surface) click)
    {
        if (click.Tooth != _tooth)
        {
            SelectTooth(click.Tooth);
            return;
        }

        if (_newProcedure is not null)
        {
            _newProcedure.Surfaces = DentalSurfaces.Toggle(_newProcedure.Surfaces, click.Surface);
            return;
        }

        _editSurfaces = DentalSurfaces.Toggle(_editSurfaces, click.Surface);
    }

    /// <summary>
    /// Upserts the record for the selected tooth. Id is the existing record's id, or null when the
    /// tooth has no record yet.
    /// </summary>
    private async Task SaveToothRecord()
    {
        if (_selectedPatient is null || _tooth is null)
        {
            return;
        }

        // Set before the await so the Save button is disabled during the re-render while the
        // request runs.
        _isSaving = true;
        try
        {
            var result = await DentalService.CreateOrUpdateToothRecordAsync(new ToothRecordCreateUpdateDto
            {
                Id = SelectedRecord?.Id,
                PatientId = _selectedPatient.Id,
                ToothNumber = _tooth,
                Condition = _editCondition,
                AffectedSurfaces = _editSurfaces,
                Notes = _editNotes
            });
            // On failure the edit buffers keep the user's input, so the save can be retried
            // without re-entering anything.
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The reload refreshes the odontogram, the summary and SelectedRecord; it does not
            // touch the edit buffers, so they keep showing what was just saved.
            await LoadChartData();
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Opens a draft for the selected tooth with status Planned, prefilled with the surfaces
    /// currently set in the tooth editor. The picked service and date are reset, and Guid.Empty is
    /// sent as ToothRecordId when the tooth has no record yet.
    /// </summary>
    private void StartProcedure()
    {
        _procedureService = null;
        _procDate = DateTime.Today;
        _newProcedure = new DentalProcedureCreateDto
        {
            PatientId = _selectedPatient!.Id,
            ToothRecordId = SelectedRecord?.Id ?? Guid.Empty,
            ToothNumber = _tooth,
            Surfaces = _editSurfaces,
            Status = DentalProcedureStatus.Planned
        };
    }

    /// <summary>
    /// Copies the name, code and price of the picked service into the draft; the name and cost
    /// fields stay editable afterwards. A null pick, from clearing the field, only updates
    /// _procedureService.
    /// </summary>
    private void OnServiceChosen(MedicalServiceDto? service)
    {
        _procedureService = service;
        if (_newProcedure is null || service is null)
        {
            return;
        }

        _newProcedure.MedicalServiceId = service.Id;
        _newProcedure.ProcedureName = service.Name;
        _newProcedure.CdtCode = service.Code;
        _newProcedure.Cost = service.Price;
    }

    /// <summary>
    /// Finalises and sends the draft. Service link, date and examination id are settled here at
    /// send time rather than when the inputs change.
    /// </summary>
    private async Task SaveProcedure()
    {
        if (_newProcedure is null)
        {
            return;
        }

        _isSaving = true;
        try
        {
            if (_procedureService is null)
            {
                _newProcedure.MedicalServiceId = null;
            }

            _newProcedure.ProcedureDate = _procDate ?? DateTime.Today;
            // The examination id is attached only in visit mode; outside it, the procedure stays
            // unlinked even if the parent passed an id.
            _newProcedure.ExaminationId = InVisit ? ExaminationId : null;

            var result = await DentalService.CreateProcedureAsync(_newProcedure);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            // Before the examination is saved there is no id to tag the procedure with, so its id
            // goes into the parent's list. The list is changed in place, so the parent sees the
            // addition through the same reference.
            if (InVisit && ExaminationId is null)
            {
                VisitProcedureIds!.Add(result.Response!.Id);
            }

            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // Dropping the draft before the reload returns the tray to its Add button.
            _newProcedure = null;
            await LoadChartData();
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Asks the service to invoice the completed, unbilled work in the BilledVisit scope and, on
    /// success, opens the billing page for the returned invoice. A rejected result shows as a
    /// warning rather than an error.
    /// </summary>
    private async Task BillCompletedWork()
    {
        if (_selectedPatient is null)
        {
            return;
        }

        _isSaving = true;
        try
        {
            var result = await DentalService.BillCompletedWorkAsync(_selectedPatient.Id, BilledVisit);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Warning);
                return;
            }

            Snackbar.Add(L["InvoiceCreatedForWork"], Severity.Success);
            // The response value goes into the query string as invoiceId. Because navigation
            // leaves this view, no reload follows.
            NavigationManager.NavigateTo($"/billing?invoiceId={result.Response}");
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Marks a procedure completed. In visit mode, a procedure without an examination is then
    /// attached to the visit: linked on the server when the examination has an id, or recorded in
    /// VisitProcedureIds otherwise.
    /// </summary>
    private async Task Complete(DentalProcedureDto procedure)
    {
        var result = await DentalService.UpdateProcedureStatusAsync(procedure.Id, DentalProcedureStatus.Completed);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        if (InVisit && procedure.ExaminationId is null)
        {
            if (ExaminationId is Guid examinationId)
            {
                // A link failure is only a warning, because the status change has already
                // succeeded; the chart is still reloaded afterwards.
                var link = await DentalService.LinkProceduresToExaminationAsync(examinationId, [procedure.Id]);
                if (!link.Valid)
                {
                    Snackbar.Add(link.GetErrorMessage(), Severity.Warning);
                }
            }
            else if (!VisitProcedureIds!.Contains(procedure.Id))
            {
                VisitProcedureIds.Add(procedure.Id);
            }
        }

        await LoadChartData();
    }

    /// <summary>
    /// Deletes only after confirmation. The message box returns null when it is dismissed, so only
    /// an explicit Yes goes on to the service call.
    /// </summary>
    private async Task DeleteProcedure(DentalProcedureDto procedure)
    {
        bool? confirmed = await DialogService.ShowMessageBoxAsync(
            L["Confirm"], L["DeleteConfirmation"], L["Yes"], L["No"]);
        if (confirmed != true)
        {
            return;
        }

        var result = await DentalService.DeleteProcedureAsync(procedure.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadChartData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Builds the tree by hand with fixed sequence numbers. Each number must stay constant for its
    /// call site so the renderer can match elements across renders; every RenderFragment lambda
    /// starts its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Offline shows a single info alert instead of the tabs. No data was loaded in that state,
        // so nothing else could be rendered.
        if (_offline)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddAttribute(1, "Severity", Severity.Info);
            builder.AddAttribute(2, "Icon", Icons.Material.Filled.CloudOff);
            builder.AddAttribute(3, "ChildContent", new RenderFragment(alert =>
                alert.AddContent(4, L["ConnectionRequiredMessage"])));
            builder.CloseComponent();
            return;
        }

        // Nothing renders until the first load has set the patient.
        if (_selectedPatient is null)
        {
            return;
        }

        builder.OpenComponent<MudTabs>(5);
        builder.AddAttribute(6, "Elevation", 1);
        builder.AddAttribute(7, "Rounded", true);
        builder.AddAttribute(8, "ApplyEffectsToContainer", true);
        // The three tabs each delegate their content to a Build method, which runs only when
        // MudTabs renders that panel.
        builder.AddAttribute(9, "ChildContent", new RenderFragment(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(10);
            tabs.AddAttribute(11, "Text", L["ToothChart"]);
            tabs.AddAttribute(12, "Icon", ToothChartIcon);
            tabs.AddAttribute(13, "ChildContent", new RenderFragment(BuildToothChartTab));
            tabs.CloseComponent();

            tabs.OpenComponent<MudTabPanel>(14);
            tabs.AddAttribute(15, "Text", L["TreatmentPlans"]);
            tabs.AddAttribute(16, "Icon", TreatmentPlansIcon);
            tabs.AddAttribute(17, "ChildContent", new RenderFragment(BuildTreatmentPlansTab));
            tabs.CloseComponent();

            tabs.OpenComponent<MudTabPanel>(18);
            tabs.AddAttribute(19, "Text", L["ProcedureHistory"]);
            tabs.AddAttribute(20, "Icon", Icons.Material.Filled.History);
            tabs.AddAttribute(21, "ChildContent", new RenderFragment(BuildHistoryTab));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the toolbar, the Odontogram and, once a tooth is selected, the two-panel tray below
    /// it.
    /// </summary>
    private void BuildToothChartTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pa-3");

        builder.OpenComponent<MudStack>(2);
        builder.AddAttribute(3, "Row", true);
        builder.AddAttribute(4, "AlignItems", AlignItems.Center);
        builder.AddAttribute(5, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(6, "Wrap", Wrap.Wrap);
        builder.AddAttribute(7, "Class", "mb-3");
        builder.AddAttribute(8, "ChildContent", new RenderFragment(BuildChartToolbar));
        builder.CloseComponent();

        // The condition is passed only while a tooth is selected. The Odontogram receives the
        // unsaved edit buffers for that tooth rather than its stored record values.
        ToothCondition? selectedCondition = _tooth is null ? null : _editCondition;
        builder.OpenComponent<Odontogram>(9);
        builder.AddAttribute(10, "Records", _toothRecords);
        builder.AddAttribute(11, "Dentition", _dentition);
        builder.AddAttribute(12, "SelectedTooth", _tooth);
        builder.AddAttribute(13, "SelectedCondition", selectedCondition);
        builder.AddAttribute(14, "SelectedSurfaces", _editSurfaces);
        // Tooth and surface clicks are wrapped with this component as the receiver, so Blazor
        // re-renders the panel after each handler runs.
        builder.AddAttribute(15, "OnToothClick", EventCallback.Factory.Create<string>(this, SelectTooth));
        builder.AddAttribute(16, "OnSurfaceClick", EventCallback.Factory.Create<(string, char)>(this, OnSurfaceClicked));
        builder.CloseComponent();

        if (_tooth is not null)
        {
            builder.OpenComponent<MudGrid>(17);
            builder.AddAttribute(18, "Class", "mt-3");
            builder.AddAttribute(19, "Spacing", 3);
            builder.AddAttribute(20, "ChildContent", new RenderFragment(BuildToothTray));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Holds the dentition switch, the bill button when there is unbilled work, and the summary
    /// line when a summary exists.
    /// </summary>
    private void BuildChartToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButtonGroup>(0);
        builder.AddAttribute(1, "Variant", Variant.Outlined);
        builder.AddAttribute(2, "Size", Size.Small);
        builder.AddAttribute(3, "Color", Color.Primary);
        builder.AddAttribute(4, "aria-label", L["Dentition"]);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(group =>
        {
            // One button per Dentition value, with the filled variant marking the current one.
            // Clicking changes only local view state and causes no reload.
            foreach (var option in Enum.GetValues<Dentition>())
            {
                group.OpenComponent<MudButton>(6);
                group.AddAttribute(7, "Variant", _dentition == option ? Variant.Filled : Variant.Outlined);
                // A C# foreach gives each iteration its own option variable, so each lambda sets
                // its own value.
                group.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dentition = option));
                group.AddAttribute(9, "ChildContent", new RenderFragment(text =>
                    text.AddContent(10, L[$"Dentition_{option}"])));
                group.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (_unbilledCount > 0)
        {
            builder.OpenComponent<MudButton>(11);
            builder.AddAttribute(12, "Variant", Variant.Filled);
            builder.AddAttribute(13, "Color", Color.Secondary);
            builder.AddAttribute(14, "Size", Size.Small);
            builder.AddAttribute(15, "StartIcon", BillIcon);
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BillCompletedWork));
            builder.AddAttribute(17, "Disabled", _isSaving);
            // string.Format fills the localized pattern with _unbilledCount, so the label shows
            // how many procedures the invoice would cover.
            builder.AddAttribute(18, "ChildContent", new RenderFragment(text =>
                text.AddContent(19, string.Format(L["BillCompletedWork"].Value, _unbilledCount))));
            builder.CloseComponent();
        }

        // Decayed and missing counts come from the server summary, while the planned count and
        // total are computed locally in LoadChartData. The summary line shows only when _summary
        // exists.
        if (_summary is not null)
        {
            builder.OpenComponent<MudText>(20);
            builder.AddAttribute(21, "Typo", Typo.body2);
            builder.AddAttribute(22, "Class", "dental-chart__summary");
            builder.AddAttribute(23, "ChildContent", new RenderFragment(summary =>
            {
                summary.OpenElement(24, "b");
                summary.AddContent(25, _summary.DecayedTeeth);
                summary.CloseElement();
                summary.AddContent(26, " ");
                summary.AddContent(27, L["ToothCondition_Decayed"]);
                summary.AddContent(28, " · ");
                summary.OpenElement(29, "b");
                summary.AddContent(30, _summary.MissingTeeth);
                summary.CloseElement();
                summary.AddContent(31, " ");
                summary.AddContent(32, L["ToothCondition_Missing"]);
                summary.AddContent(33, " · ");
                summary.OpenElement(34, "b");
                summary.AddContent(35, _plannedCount);
                summary.CloseElement();
                summary.AddContent(36, " ");
                summary.AddContent(37, L["DentalStatus_Planned"]);
                summary.AddContent(38, " · ");
                summary.OpenElement(39, "b");
                summary.AddContent(40, Money.Format(_plannedTotal));
                summary.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// On medium screens the editor takes 5 of 12 grid columns and the procedure list 7; on
    /// extra-small screens both stack at full width.
    /// </summary>
    private void BuildToothTray(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "md", 5);
        builder.AddAttribute(3, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudPaper>(4);
            item.AddAttribute(5, "Class", "pa-3");
            item.AddAttribute(6, "Outlined", true);
            item.AddAttribute(7, "ChildContent", new RenderFragment(BuildToothEditor));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(8);
        builder.AddAttribute(9, "xs", 12);
        builder.AddAttribute(10, "md", 7);
        builder.AddAttribute(11, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudPaper>(12);
            item.AddAttribute(13, "Class", "pa-3");
            item.AddAttribute(14, "Outlined", true);
            item.AddAttribute(15, "ChildContent", new RenderFragment(BuildToothProcedures));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the editor for the selected tooth. Every input writes only to the edit buffers;
    /// nothing is persisted until Save calls SaveToothRecord.
    /// </summary>
    private void BuildToothEditor(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "Class", "mb-2");
        builder.AddAttribute(3, "ChildContent", new RenderFragment(text =>
        {
            text.AddContent(4, L["Tooth"]);
            text.AddContent(5, " ");
            text.AddContent(6, _tooth);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(7);
        builder.AddAttribute(8, "Typo", Typo.caption);
        builder.AddAttribute(9, "ChildContent", new RenderFragment(text => text.AddContent(10, L["Condition"])));
        builder.CloseComponent();

        // A single-selection chip set bound to _editCondition, with one chip per ToothCondition
        // value labelled by the localization key ToothCondition_{name}.
        builder.OpenComponent<MudChipSet<ToothCondition>>(11);
        builder.AddAttribute(12, "SelectedValue", _editCondition);
        builder.AddAttribute(13, "SelectedValueChanged", EventCallback.Factory.Create<ToothCondition>(this, v => _editCondition = v));
        builder.AddAttribute(14, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddAttribute(15, "CheckMark", false);
        builder.AddAttribute(16, "Size", Size.Small);
        builder.AddAttribute(17, "Class", "mb-2");
        builder.AddAttribute(18, "ChildContent", new RenderFragment(chips =>
        {
            foreach (var condition in Enum.GetValues<ToothCondition>())
            {
                chips.OpenComponent<MudChip<ToothCondition>>(19);
                chips.AddAttribute(20, "Value", condition);
                chips.AddAttribute(21, "Variant", Variant.Outlined);
                chips.AddAttribute(22, "Color", Color.Primary);
                chips.AddAttribute(23, "ChildContent", new RenderFragment(text =>
                    text.AddContent(24, L[$"ToothCondition_{condition}"])));
                chips.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(25);
        builder.AddAttribute(26, "Typo", Typo.caption);
        builder.AddAttribute(27, "ChildContent", new RenderFragment(text => text.AddContent(28, L["AffectedSurfaces"])));
        builder.CloseComponent();

        // The same SurfaceChips fragment as in the procedure form, here toggling the tooth
        // record's surfaces.
        builder.AddContent(29, SurfaceChips(_editSurfaces, s => _editSurfaces = DentalSurfaces.Toggle(_editSurfaces, s)));

        builder.OpenComponent<MudTextField<string>>(30);
        builder.AddAttribute(31, "Label", L["Notes"]);
        builder.AddAttribute(32, "Class", "mt-2");
        builder.AddAttribute(33, "Lines", 2);
        builder.AddAttribute(34, "Variant", Variant.Outlined);
        builder.AddAttribute(35, "Value", _editNotes);
        builder.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editNotes = value));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(37);
        builder.AddAttribute(38, "Variant", Variant.Filled);
        builder.AddAttribute(39, "Color", Color.Primary);
        builder.AddAttribute(40, "Class", "mt-3");
        builder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveToothRecord));
        builder.AddAttribute(42, "Disabled", _isSaving);
        builder.AddAttribute(43, "ChildContent", new RenderFragment(text => text.AddContent(44, L["Save"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a header whose Add button is hidden while a draft is open, then the draft form, then
    /// the selected tooth's procedures. The empty-state text appears only when there are no
    /// procedures and no draft.
    /// </summary>
    private void BuildToothProcedures(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Row", true);
        builder.AddAttribute(2, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(3, "AlignItems", AlignItems.Center);
        builder.AddAttribute(4, "Class", "mb-2");
        builder.AddAttribute(5, "ChildContent", new RenderFragment(header =>
        {
            header.OpenComponent<MudText>(6);
            header.AddAttribute(7, "Typo", Typo.h6);
            header.AddAttribute(8, "ChildContent", new RenderFragment(text => text.AddContent(9, L["Procedures"])));
            header.CloseComponent();

            if (_newProcedure is null)
            {
                header.OpenComponent<MudButton>(10);
                header.AddAttribute(11, "Variant", Variant.Text);
                header.AddAttribute(12, "Color", Color.Primary);
                header.AddAttribute(13, "StartIcon", Icons.Material.Filled.Add);
                header.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartProcedure));
                header.AddAttribute(15, "ChildContent", new RenderFragment(text => text.AddContent(16, L["AddProcedure"])));
                header.CloseComponent();
            }
        }));
        builder.CloseComponent();

        if (_newProcedure is not null)
        {
            builder.OpenComponent<MudPaper>(17);
            builder.AddAttribute(18, "Class", "pa-3 mb-3");
            builder.AddAttribute(19, "Elevation", 0);
            builder.AddAttribute(20, "Style", "background: var(--mud-palette-background-gray)");
            builder.AddAttribute(21, "ChildContent", new RenderFragment(BuildProcedureForm));
            builder.CloseComponent();
        }

        // Read once into a local because SelectedProcedures builds a new sorted list on each
        // access.
        var procedures = SelectedProcedures;
        if (procedures.Count > 0)
        {
            builder.OpenComponent<MudSimpleTable>(22);
            builder.AddAttribute(23, "Dense", true);
            builder.AddAttribute(24, "Hover", true);
            builder.AddAttribute(25, "ChildContent", new RenderFragment(table =>
            {
                table.OpenElement(26, "tbody");
                foreach (var p in procedures)
                {
                    table.AddContent(27, ProcedureRow(p, false));
                }
                table.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_newProcedure is null)
        {
            builder.OpenComponent<MudText>(28);
            builder.AddAttribute(29, "Typo", Typo.body2);
            builder.AddAttribute(30, "Color", Color.Default);
            builder.AddAttribute(31, "ChildContent", new RenderFragment(text => text.AddContent(32, L["NoProcedures"])));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Most inputs write straight into the draft through their ValueChanged callbacks. The service
    /// and the date go to separate fields that SaveProcedure reads when saving.
    /// </summary>
    private void BuildProcedureForm(RenderTreeBuilder builder)
    {
        // This form renders only while _newProcedure is set, so the null-forgiving access holds.
        // The lambdas below capture this local, so edits land on the draft that was open when the
        // form rendered.
        var procedure = _newProcedure!;

        builder.OpenComponent<MudAutocomplete<MedicalServiceDto>>(0);
        builder.AddAttribute(1, "Label", L["PriceListService"]);
        builder.AddAttribute(2, "Value", _procedureService);
        builder.AddAttribute(3, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<MedicalServiceDto>>>(SearchServices));
        builder.AddAttribute(4, "ToStringFunc", new Func<MedicalServiceDto?, string?>(ServiceLabel));
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<MedicalServiceDto>(this, OnServiceChosen));
        builder.AddAttribute(6, "Dense", true);
        builder.AddAttribute(7, "Variant", Variant.Outlined);
        builder.AddAttribute(8, "Clearable", true);
        builder.AddAttribute(9, "Class", "mb-2");
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(10);
        builder.AddAttribute(11, "Label", L["ProcedureName"]);
        builder.AddAttribute(12, "Variant", Variant.Outlined);
        builder.AddAttribute(13, "Class", "mb-2");
        builder.AddAttribute(14, "Value", procedure.ProcedureName);
        builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => procedure.ProcedureName = value));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(16);
        builder.AddAttribute(17, "Typo", Typo.caption);
        builder.AddAttribute(18, "ChildContent", new RenderFragment(text => text.AddContent(19, L["Surfaces"])));
        builder.CloseComponent();

        builder.AddContent(20, SurfaceChips(procedure.Surfaces, s => procedure.Surfaces = DentalSurfaces.Toggle(procedure.Surfaces, s)));

        builder.OpenComponent<MudGrid>(21);
        builder.AddAttribute(22, "Spacing", 2);
        builder.AddAttribute(23, "Class", "mt-1");
        builder.AddAttribute(24, "ChildContent", new RenderFragment(grid =>
        {
            grid.OpenComponent<MudItem>(25);
            grid.AddAttribute(26, "xs", 6);
            grid.AddAttribute(27, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudSelect<DentalProcedureStatus>>(28);
                item.AddAttribute(29, "Label", L["Status"]);
                item.AddAttribute(30, "Variant", Variant.Outlined);
                item.AddAttribute(31, "Dense", true);
                item.AddAttribute(32, "Value", procedure.Status);
                item.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<DentalProcedureStatus>(this, value => procedure.Status = value));
                item.AddAttribute(34, "ChildContent", new RenderFragment(options =>
                {
                    // The form offers only Planned, Completed and Refused; InProgress cannot be
                    // chosen here.
                    foreach (var status in new[] { DentalProcedureStatus.Planned, DentalProcedureStatus.Completed, DentalProcedureStatus.Refused })
                    {
                        options.OpenComponent<MudSelectItem<DentalProcedureStatus>>(35);
                        options.AddAttribute(36, "Value", status);
                        options.AddAttribute(37, "ChildContent", new RenderFragment(text =>
                            text.AddContent(38, L[$"DentalStatus_{status}"])));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(39);
            grid.AddAttribute(40, "xs", 6);
            grid.AddAttribute(41, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudNumericField<decimal>>(42);
                item.AddAttribute(43, "Label", L["Cost"]);
                item.AddAttribute(44, "Variant", Variant.Outlined);
                // Min 0 stops the field from accepting a negative cost.
                item.AddAttribute(45, "Min", 0m);
                item.AddAttribute(46, "HideSpinButtons", true);
                item.AddAttribute(47, "Margin", Margin.Dense);
                item.AddAttribute(48, "Value", procedure.Cost);
                item.AddAttribute(49, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => procedure.Cost = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(50);
            grid.AddAttribute(51, "xs", 12);
            grid.AddAttribute(52, "sm", 6);
            grid.AddAttribute(53, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudSelect<Guid?>>(54);
                item.AddAttribute(55, "Label", L["Doctor"]);
                item.AddAttribute(56, "Variant", Variant.Outlined);
                item.AddAttribute(57, "Dense", true);
                item.AddAttribute(58, "Clearable", true);
                // The select is clearable, so the doctor can be left unset as null.
                item.AddAttribute(59, "Value", procedure.PerformedByEmployeeId);
                item.AddAttribute(60, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => procedure.PerformedByEmployeeId = value));
                item.AddAttribute(61, "ChildContent", new RenderFragment(options =>
                {
                    foreach (var doctor in _doctors)
                    {
                        options.OpenComponent<MudSelectItem<Guid?>>(62);
                        options.AddAttribute(63, "Value", doctor.Id);
                        options.AddAttribute(64, "ChildContent", new RenderFragment(text => text.AddContent(65, doctor.Name)));
                        options.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(66);
            grid.AddAttribute(67, "xs", 12);
            grid.AddAttribute(68, "sm", 6);
            grid.AddAttribute(69, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudDatePicker>(70);
                item.AddAttribute(71, "Label", L["Date"]);
                item.AddAttribute(72, "Variant", Variant.Outlined);
                item.AddAttribute(73, "Editable", true);
                item.AddAttribute(74, "Date", _procDate);
                item.AddAttribute(75, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _procDate = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(76);
        builder.AddAttribute(77, "Label", L["Notes"]);
        builder.AddAttribute(78, "Lines", 2);
        builder.AddAttribute(79, "Variant", Variant.Outlined);
        builder.AddAttribute(80, "Class", "mt-2");
        builder.AddAttribute(81, "Value", procedure.Notes);
        builder.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<string>(this, value => procedure.Notes = value));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(83);
        builder.AddAttribute(84, "Row", true);
        builder.AddAttribute(85, "Justify", Justify.FlexEnd);
        builder.AddAttribute(86, "Class", "mt-2");
        builder.AddAttribute(87, "ChildContent", new RenderFragment(actions =>
        {
            actions.OpenComponent<MudButton>(88);
            actions.AddAttribute(89, "Variant", Variant.Text);
            // Cancel drops the draft without any service call; the tooth editor's buffers are
            // untouched.
            actions.AddAttribute(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _newProcedure = null));
            actions.AddAttribute(91, "ChildContent", new RenderFragment(text => text.AddContent(92, L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(93);
            actions.AddAttribute(94, "Variant", Variant.Filled);
            actions.AddAttribute(95, "Color", Color.Primary);
            actions.AddAttribute(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProcedure));
            actions.AddAttribute(97, "Disabled", _isSaving);
            actions.AddAttribute(98, "ChildContent", new RenderFragment(text => text.AddContent(99, L["Save"])));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Delegates treatment plans to TreatmentPlanPanel and passes LoadChartData as OnChartChanged,
    /// so counts and lists here are refreshed when that panel reports a change.
    /// </summary>
    private void BuildTreatmentPlansTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pa-3");
        builder.OpenComponent<TreatmentPlanPanel>(2);
        builder.AddAttribute(3, "PatientId", _selectedPatient!.Id);
        builder.AddAttribute(4, "Doctors", _doctors);
        builder.AddAttribute(5, "OnChartChanged", EventCallback.Factory.Create(this, LoadChartData));
        builder.AddComponentReferenceCapture(6, panel => _planPanel = (TreatmentPlanPanel)panel);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Lists every procedure of the patient in the order LoadChartData received them, with the
    /// tooth and date columns shown.
    /// </summary>
    private void BuildHistoryTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pa-3");

        if (_allProcedures.Count == 0)
        {
            builder.OpenComponent<MudText>(2);
            builder.AddAttribute(3, "Typo", Typo.body2);
            builder.AddAttribute(4, "ChildContent", new RenderFragment(text => text.AddContent(5, L["NoProcedures"])));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudSimpleTable>(6);
            builder.AddAttribute(7, "Dense", true);
            builder.AddAttribute(8, "Hover", true);
            builder.AddAttribute(9, "ChildContent", new RenderFragment(table =>
            {
                table.OpenElement(10, "thead");
                table.OpenElement(11, "tr");
                // The headings double as localization keys. The extra empty header cell sits above
                // the action buttons column that ProcedureRow adds.
                foreach (var heading in new[] { "Tooth", "Procedure", "Date", "Status", "Cost" })
                {
                    table.OpenElement(12, "th");
                    table.AddContent(13, L[heading]);
                    table.CloseElement();
                }
                table.AddMarkupContent(14, "<th></th>");
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(15, "tbody");
                foreach (var p in _allProcedures)
                {
                    table.AddContent(16, ProcedureRow(p, true));
                }
                table.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    // Surface legend letters: posterior teeth read M O D B L; anterior
    // teeth have no occlusal face, so they read M I D B L.
    private RenderFragment SurfaceChips(string? surfaces, Action<char> toggle) => builder =>
    {
        // The letter set depends on the selected tooth, not on the surfaces string; with no tooth
        // selected, the posterior set is used.
        var anterior = _tooth is not null && DentalTeeth.IsAnterior(_tooth);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dental-chart__surfaces");
        // The ltr direction keeps the letter order fixed inside right-to-left layouts.
        builder.AddAttribute(2, "dir", "ltr");
        builder.AddAttribute(3, "role", "group");
        builder.AddAttribute(4, "aria-label", L["Surfaces"]);
        foreach (var surface in anterior ? "MIDBL" : "MODBL")
        {
            // Each chip's state is read from the given string, and clicks call the supplied
            // toggle, so one fragment serves both the tooth editor and the procedure draft.
            var on = DentalSurfaces.Contains(surfaces, surface);
            builder.OpenComponent<MudChip<string>>(5);
            builder.AddAttribute(6, "Color", on ? Color.Primary : Color.Default);
            builder.AddAttribute(7, "Variant", on ? Variant.Filled : Variant.Outlined);
            builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => toggle(surface)));
            builder.AddAttribute(9, "aria-pressed", on ? "true" : "false");
            builder.AddAttribute(10, "title", L[$"Surface_{surface}"]);
            builder.AddAttribute(11, "ChildContent", new RenderFragment(chip => chip.AddContent(12, surface)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Renders one table row. With showTooth true, as in history, it adds the tooth-and-surfaces
    /// column and the date column; the tooth tray passes false and shows the surfaces in brackets
    /// after the name instead.
    /// </summary>
    private RenderFragment ProcedureRow(DentalProcedureDto p, bool showTooth) => builder =>
    {
        builder.OpenElement(0, "tr");
        if (showTooth)
        {
            builder.OpenElement(1, "td");
            // The bdi element with ltr direction keeps tooth numbers and surface letters in order
            // inside right-to-left text.
            builder.OpenElement(2, "bdi");
            builder.AddAttribute(3, "dir", "ltr");
            builder.AddContent(4, p.ToothNumber);
            builder.AddContent(5, " ");
            builder.AddContent(6, p.Surfaces);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(7, "td");
        builder.AddContent(8, p.ProcedureName);
        if (!showTooth && !string.IsNullOrEmpty(p.Surfaces))
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "ms-1");
            builder.OpenElement(11, "bdi");
            builder.AddAttribute(12, "dir", "ltr");
            builder.AddContent(13, "(");
            builder.AddContent(14, p.Surfaces);
            builder.AddContent(15, ")");
            builder.CloseElement();
            builder.CloseElement();
        }
        // Marks procedures belonging to the current visit, as decided by IsThisVisit.
        if (IsThisVisit(p))
        {
            builder.OpenComponent<StatusPill>(16);
            builder.AddAttribute(17, "PillSize", StatusSize.Small);
            builder.AddAttribute(18, "Tone", StatusTone.Brand);
            builder.AddAttribute(19, "Label", L["ThisVisit"]);
            builder.AddAttribute(20, "CssClass", "ms-1");
            builder.CloseComponent();
        }
        if (!string.IsNullOrEmpty(p.PerformedByName))
        {
            builder.OpenComponent<MudText>(21);
            builder.AddAttribute(22, "Typo", Typo.caption);
            builder.AddAttribute(23, "Class", "d-block");
            builder.AddAttribute(24, "ChildContent", new RenderFragment(text => text.AddContent(25, p.PerformedByName)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (showTooth)
        {
            builder.OpenElement(26, "td");
            builder.AddContent(27, p.ProcedureDate.ToString("d"));
            builder.CloseElement();
        }

        builder.OpenElement(28, "td");
        builder.OpenComponent<StatusPill>(29);
        builder.AddAttribute(30, "PillSize", StatusSize.Small);
        // The pill colour comes from StatusToneFor, and its label from the localization key
        // DentalStatus_{status}.
        builder.AddAttribute(31, "Tone", StatusToneFor(p.Status));
        builder.AddAttribute(32, "Label", L[$"DentalStatus_{p.Status}"]);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(33, "td");
        builder.AddContent(34, Money.Format(p.Cost));
        builder.CloseElement();

        builder.OpenElement(35, "td");
        builder.AddAttribute(36, "class", "text-end");
        builder.AddAttribute(37, "style", "white-space: nowrap");
        // Only Planned or InProgress procedures offer the complete action, and only unbilled ones
        // offer delete, so a billed completed row has no actions.
        if (p.Status is DentalProcedureStatus.Planned or DentalProcedureStatus.InProgress)
        {
            builder.OpenComponent<MudIconButton>(38);
            builder.AddAttribute(39, "Icon", Icons.Material.Filled.CheckCircle);
            builder.AddAttribute(40, "Size", Size.Small);
            builder.AddAttribute(41, "Color", Color.Success);
            builder.AddAttribute(42, "title", L["MarkCompleted"]);
            builder.AddAttribute(43, "aria-label", L["MarkCompleted"]);
            // Each lambda captures its own p, so the button acts on the procedure of its own row.
            builder.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Complete(p)));
            builder.CloseComponent();
        }
        if (!p.IsBilled)
        {
            builder.OpenComponent<MudIconButton>(45);
            builder.AddAttribute(46, "Icon", Icons.Material.Filled.Delete);
            builder.AddAttribute(47, "Size", Size.Small);
            builder.AddAttribute(48, "Color", Color.Error);
            builder.AddAttribute(49, "aria-label", L["Delete"]);
            builder.AddAttribute(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteProcedure(p)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// True in visit mode when the procedure carries the saved examination id or appears in
    /// VisitProcedureIds. The list check covers work collected before the examination had an id.
    /// </summary>
    private bool IsThisVisit(DentalProcedureDto p) =>
        InVisit && ((ExaminationId is not null && p.ExaminationId == ExaminationId) ||
                    (VisitProcedureIds?.Contains(p.Id) ?? false));

    /// <summary>
    /// Maps each status to a pill tone; any status not listed falls back to Neutral.
    /// </summary>
    private static StatusTone StatusToneFor(DentalProcedureStatus status) => status switch
    {
        DentalProcedureStatus.Planned => StatusTone.Danger,
        DentalProcedureStatus.InProgress => StatusTone.Warning,
        DentalProcedureStatus.Completed => StatusTone.Info,
        DentalProcedureStatus.Refused => StatusTone.Muted,
        _ => StatusTone.Neutral // Cancelled
    };
}
