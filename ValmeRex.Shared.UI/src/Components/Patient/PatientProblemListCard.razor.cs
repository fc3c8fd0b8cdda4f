/*
 * Shows a patient's recorded conditions on a card and lets the user add, edit or delete them
 * through a dialog. OnParametersSetAsync loads the list through the gate only when PatientId
 * changes, and sorts active entries first. OpenNew and OpenEdit fill a working copy in _form, load
 * the chronic catalog if needed, and open the dialog. SaveAsync and DeleteAsync write through the
 * service, reload the list, then raise Changed. Load failures show through _error; save and delete
 * failures show as snackbar messages.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Patient;

public partial class PatientProblemListCard : ComponentBase
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private CircuitDataGate Gate { get; set; } = default!;

    [Inject]
    private ILookupService LookupService { get; set; } = default!;

    [Inject]
    private IPatientConditionService ConditionService { get; set; } = default!;

    [Parameter, EditorRequired]
    public Guid PatientId { get; set; }

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Raised after a condition is saved or deleted via this card, so the
    /// host can refresh data that depends on the patient's problem list.
    /// </summary>
    [Parameter]
    public EventCallback Changed { get; set; }

    /// <summary>
    /// Replaced wholesale by each load, never edited in place, and kept in active-first order.
    /// </summary>
    private List<PatientConditionDto> _conditions = new();
    /// <summary>
    /// Chronic catalog cache; while it is empty, LoadChronicsAsync fetches again, so a failed
    /// lookup is retried on the next dialog open.
    /// </summary>
    private IReadOnlyList<ChronicDto> _chronics = Array.Empty<ChronicDto>();
    private bool _loading;
    private bool _dialogVisible;
    /// <summary>
    /// Starts as Guid.Empty, so a PatientId of Guid.Empty never triggers a load.
    /// </summary>
    private Guid _loadedFor;
    private string? _error;

    /// <summary>
    /// Dialog working copy; an Id of Guid.Empty marks it as new for SaveAsync.
    /// </summary>
    private PatientConditionDto _form = new();
    /// <summary>
    /// Counts Active, Recurrence and Relapse entries, matching IsActive.
    /// </summary>
    private int ActiveCount => _conditions.Count(IsActive);

    protected override async Task OnParametersSetAsync()
    {
        // Blazor calls this whenever any parameter is set, including Class or Changed, so without
        // this guard the list would be refetched on every host render.
        if (PatientId == _loadedFor) return;
        _loadedFor = PatientId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _loading = true;
        try
        {
            var result = await Gate.RunAsync(() => ConditionService.GetPatientConditionsAsync(PatientId));
            // A null Response counts as empty. OrderBy is stable: Resolved, Active, Relapse in
            // service order becomes Active, Relapse, Resolved.
            _error = result.Valid ? null : result.GetErrorMessage();
            _conditions = result.Valid
                ? (result.Response ?? Array.Empty<PatientConditionDto>()).OrderBy(c => IsActive(c) ? 0 : 1).ToList()
                : new List<PatientConditionDto>();
        }
        catch (Exception ex)
        {
            // Clearing the list keeps a previous patient's conditions from staying on screen after
            // a failed load.
            _error = ex.Message;
            _conditions = new List<PatientConditionDto>();
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task OpenNew()
    {
        // A new entry defaults to EncounterDiagnosis with no chronic link.
        _form = new PatientConditionDto { PatientId = PatientId, Category = PatientConditionCategory.EncounterDiagnosis };
        await LoadChronicsAsync();
        _dialogVisible = true;
    }

    private async Task LoadChronicsAsync()
    {
        // Best-effort: lets the doctor pick a chronic disease instead of free
        // text. If the lookup is unavailable the plain free-text path still works.
        if (_chronics.Count > 0) return;

        // The exception is swallowed and _chronics stays empty.
        try
        {
            _chronics = (await Gate.RunAsync(() => LookupService.GetChronicsAsync())).ToList();
        }
        catch (Exception)
        {
            // Free-text entry remains available even if the lookup fails.
        }
    }

    /// <summary>
    /// Picking a chronic condition auto-fills the name from the catalog entry,
    /// but only overwrites the name when it was blank or still matched the
    /// previously picked catalog value — a hand-typed name is never clobbered.
    /// </summary>
    private void OnChronicChanged(Guid? chronicId)
    {
        // Read before ChronicId is overwritten so the comparison uses the old pick. If "Asthma"
        // was picked and auto-filled, picking "Diabetes" replaces the name. If the name was
        // hand-edited to "Asthma, mild", it stays. Clearing the pick leaves the name unchanged.
        var previousCatalogName = _chronics.FirstOrDefault(c => c.Id == _form.ChronicId)?.Name;
        _form.ChronicId = chronicId;

        var chronic = _chronics.FirstOrDefault(c => c.Id == chronicId);
        if (chronic != null &&
            (string.IsNullOrWhiteSpace(_form.ConditionName) || _form.ConditionName == previousCatalogName))
        {
            _form.ConditionName = chronic.Name;
        }
    }

    private async Task OpenEdit(PatientConditionDto condition)
    {
        await LoadChronicsAsync();
        // Copying field by field means dialog edits do not touch the listed entry, so closing
        // without saving leaves the list as it was.
        _form = new PatientConditionDto
        {
            Id = condition.Id,
            PatientId = condition.PatientId,
            RecordedByEmployeeId = condition.RecordedByEmployeeId,
            ConditionCode = condition.ConditionCode,
            ConditionName = condition.ConditionName,
            Category = condition.Category,
            ClinicalStatus = condition.ClinicalStatus,
            VerificationStatus = condition.VerificationStatus,
            Severity = condition.Severity,
            BodySite = condition.BodySite,
            OnsetDate = condition.OnsetDate,
            AbatementDate = condition.AbatementDate,
            RecordedDate = condition.RecordedDate,
            Notes = condition.Notes,
            ChronicId = condition.ChronicId,
        };
        _dialogVisible = true;
    }

    private async Task SaveAsync()
    {
        // The empty Id chooses between create and update.
        var result = _form.Id == Guid.Empty
            ? await Gate.RunAsync(() => ConditionService.CreateConditionAsync(_form))
            : await Gate.RunAsync(() => ConditionService.UpdateConditionAsync(_form.Id, _form));

        // On failure the dialog stays open with _form intact, so the user can retry.
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
        _dialogVisible = false;
        // The list is reloaded before Changed fires, so the card is current when the host reacts.
        await LoadAsync();
        await Changed.InvokeAsync();
    }

    private async Task DeleteAsync(Guid id, string name)
    {
        // Declining the confirmation leaves the data and the list untouched.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, name))
        {
            return;
        }

        var result = await Gate.RunAsync(() => ConditionService.DeleteConditionAsync(id));
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }

        Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
        await LoadAsync();
        await Changed.InvokeAsync();
    }

    private static bool IsActive(PatientConditionDto condition) =>
        condition.ClinicalStatus is PatientConditionClinicalStatus.Active
            or PatientConditionClinicalStatus.Recurrence
            or PatientConditionClinicalStatus.Relapse;

    /// <summary>
    /// Relapse gets a stronger tone than Active or Recurrence; any status not listed falls to
    /// Muted.
    /// </summary>
    private static StatusTone ClinicalStatusTone(PatientConditionClinicalStatus status) => status switch
    {
        PatientConditionClinicalStatus.Active => StatusTone.Warning,
        PatientConditionClinicalStatus.Recurrence => StatusTone.Warning,
        PatientConditionClinicalStatus.Relapse => StatusTone.Danger,
        PatientConditionClinicalStatus.Remission => StatusTone.Info,
        PatientConditionClinicalStatus.Resolved => StatusTone.Success,
        _ => StatusTone.Muted,
    };
}
