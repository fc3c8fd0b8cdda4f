/*
 * Backs a Blazor panel that lists a patient's allergies and checks a user-built drug list for
 * interactions. Initialization decides once whether a hybrid host lacks network, and while that
 * flag is set, parameter changes load nothing. Otherwise each new PatientId clears the previous
 * check result and reloads allergies. Adding, deactivating or deleting an allergy reloads the list
 * on success and shows a snackbar either way. Allergy load failures go into _error instead of a
 * snackbar. Static switches map the severity enums to display tones and alert levels.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// The drug-interactions + patient-allergies panel, parameterised by
/// <see cref="PatientId"/>.
///
/// Loads the patient's allergies whenever the patient changes. Interaction
/// checks run only when the user asks for them.
///
/// <para>The interaction check and the allergy list are server-only; on a
/// hybrid host without network the panel shows a connection-required
/// message instead.</para>
/// </summary>
public partial class PatientDrugInteractionsPanel
{
    /// <summary>
    /// Starts as Guid.Empty, so the first parameter set loads allergies for any other patient id.
    /// </summary>
    private Guid _loadedFor;
    private string? _error;
    private string _drugInput = "";
    private List<string> _drugList = [];
    private bool _isChecking;
    private DrugInteractionCheckResultDto? _checkResult;
    private List<PatientAllergyDto> _allergies = [];
    private bool _isLoadingAllergies;
    private bool _showAllergyDialog;
    private PatientAllergyCreateDto _newAllergy = new();
    private DateTime? _allergyOnsetDate;

    [Parameter, EditorRequired] public Guid PatientId { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private HostMode HostMode { get; set; } = default!;
    [Inject] private CircuitDataGate Gate { get; set; } = default!;
    [Inject] private IDrugInteractionService DrugService { get; set; } = default!;

    /// <summary>True when the hybrid host's <see cref="IClientConnectivity"/>
    /// reports no network — the interaction/allergy calls are API-only, so
    /// they are blocked offline. The server host is always connected.
    /// </summary>
    private bool _offline;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Evaluated only here, so this instance keeps the value for its lifetime; if no
        // IClientConnectivity is registered, the pattern fails and the panel counts as connected.
        _offline = HostMode.IsHybrid
            && Services.GetService<IClientConnectivity>() is { HasNetwork: false };
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // Offline: the allergy and interaction calls are API-only; the
        // markup shows the connection-required message instead.
        if (_offline || PatientId == _loadedFor)
        {
            return;
        }
        // Recorded before the await so a parameter set arriving during the load with the same id
        // returns early instead of loading twice.
        _loadedFor = PatientId;
        // Clears the previous patient's interaction result; the typed drug list is left as it is.
        _checkResult = null;
        _allergies = [];
        await LoadAllergies();
    }

    private void AddDrug()
    {
        // Input is trimmed and compared case-insensitively, so " Aspirin " is not added when
        // "aspirin" is already listed, and the input then stays in the box because it is cleared
        // only on a successful add.
        if (!string.IsNullOrWhiteSpace(_drugInput) &&
            !_drugList.Contains(_drugInput.Trim(), StringComparer.OrdinalIgnoreCase))
        {
            _drugList.Add(_drugInput.Trim());
            _drugInput = "";
        }
    }

    private async Task CheckInteractions()
    {
        // With an empty list no service call is made.
        if (_drugList.Count < 1)
        {
            return;
        }

        _isChecking = true;
        try
        {
            var result = await DrugService.CheckInteractionsAsync(PatientId, _drugList);
            if (result.Valid)
            {
                _checkResult = result.Response;
            }
            else
            {
                // An invalid result leaves any earlier _checkResult on screen.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success, error and exception, so the checking indicator is always reset.
            _isChecking = false;
        }
    }

    private async Task LoadAllergies()
    {
        _isLoadingAllergies = true;
        try
        {
            var r = await Gate.RunAsync(() => DrugService.GetPatientAllergiesAsync(PatientId));
            if (r.Valid)
            {
                // Copies the response into a new list owned by the panel.
                _allergies = [.. r.Response];
                _error = null;
            }
            else
            {
                // An invalid response is shown as an error, like a thrown call.
                _error = r.GetErrorMessage();
                // The list is emptied so a stale list never shows beside the error.
                _allergies = [];
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            _allergies = [];
        }
        finally
        {
            _isLoadingAllergies = false;
        }
    }

    private void ShowNewAllergy()
    {
        // A fresh DTO bound to the current patient discards anything left from an earlier unsaved
        // entry.
        _newAllergy = new PatientAllergyCreateDto { PatientId = PatientId };
        _allergyOnsetDate = null;
        _showAllergyDialog = true;
    }

    private async Task SaveAllergy()
    {
        // The onset date is held in its own field and copied into the DTO only at save time.
        _newAllergy.OnsetDate = _allergyOnsetDate;

        try
        {
            var result = await DrugService.AddAllergyAsync(_newAllergy);
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                // The dialog closes only on success, so after a failure the entered values stay
                // for correction.
                _showAllergyDialog = false;
                await LoadAllergies();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private async Task DeactivateAllergy(Guid id)
    {
        try
        {
            var result = await DrugService.DeactivateAllergyAsync(id);
            if (result.Valid)
            {
                Snackbar.Add(L["AllergyDeactivated"], Severity.Success);
                await LoadAllergies();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private async Task DeleteAllergy(PatientAllergyDto allergy)
    {
        // If the user declines, nothing is deleted and no message is shown.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, allergy.AllergenName))
        {
            return;
        }

        try
        {
            var result = await DrugService.DeleteAllergyAsync(allergy.Id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadAllergies();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Major and Contraindicated share the Danger tone, and any value not listed falls back to
    /// Neutral.
    /// </summary>
    internal static StatusTone GetSeverityTone(InteractionSeverity severity) => severity switch
    {
        InteractionSeverity.Minor => StatusTone.Info,
        InteractionSeverity.Moderate => StatusTone.Warning,
        InteractionSeverity.Major => StatusTone.Danger,
        InteractionSeverity.Contraindicated => StatusTone.Danger,
        _ => StatusTone.Neutral,
    };

    /// <summary>
    /// Picks the MudBlazor alert level; Major and Contraindicated both show as errors, and unlisted
    /// values show as Info.
    /// </summary>
    private static Severity GetInteractionSeverityLevel(InteractionSeverity severity) => severity switch
    {
        InteractionSeverity.Minor => Severity.Info,
        InteractionSeverity.Moderate => Severity.Warning,
        InteractionSeverity.Major => Severity.Error,
        InteractionSeverity.Contraindicated => Severity.Error,
        _ => Severity.Info,
    };

    /// <summary>
    /// Severe and LifeThreatening share Danger, and unlisted values get Neutral.
    /// </summary>
    private static StatusTone GetAllergySeverityTone(AllergySeverity severity) => severity switch
    {
        AllergySeverity.Mild => StatusTone.Info,
        AllergySeverity.Moderate => StatusTone.Warning,
        AllergySeverity.Severe => StatusTone.Danger,
        AllergySeverity.LifeThreatening => StatusTone.Danger,
        _ => StatusTone.Neutral,
    };
}
