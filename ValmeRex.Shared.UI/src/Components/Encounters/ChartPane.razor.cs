/*
 * Code-behind for a Blazor chart pane that takes an encounter's patient data as parameters and
 * derives the lists its markup shows: current problems, current prescriptions and a localization
 * key for allergy severity.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Components.Encounters;

public partial class ChartPane : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Parameter] public ExaminationDto? Patient { get; set; }
    [Parameter] public PatientDto? PatientDetails { get; set; }
    [Parameter] public List<PatientAllergyDto> Allergies { get; set; } = [];
    [Parameter] public List<ExaminationDto> History { get; set; } = [];
    [Parameter] public List<PatientConditionDto> Problems { get; set; } = [];
    [Parameter] public EventCallback OnExpand { get; set; }

    /// <summary>
    /// Recomputed on every read, so each use in the markup filters Problems again.
    /// </summary>
    private List<PatientConditionDto> _activeProblems =>
        Problems.Where(p => p.ClinicalStatus is
            PatientConditionClinicalStatus.Active or
            PatientConditionClinicalStatus.Recurrence or
            PatientConditionClinicalStatus.Relapse).ToList();

    /// <summary>
    /// Only the first History entry is used, so the list's order decides which visit supplies
    /// prescriptions; an empty History yields an empty list.
    /// </summary>
    private List<PrescriptionDto> _activeRx =>
        History.FirstOrDefault()?.Prescriptions.Where(p => !string.IsNullOrEmpty(p.MedicationName)).ToList()
        ?? [];

    /// <summary>
    /// Returns a resource name for lookup through L, not display text; matching ignores case, so
    /// "SEVERE" gives EncSevere, and any other value falls to EncMild.
    /// </summary>
    private string SeverityKey(string severity) =>
        severity.ToLowerInvariant() switch
        {
            "severe"   => nameof(AppStrings.EncSevere),
            "moderate" => nameof(AppStrings.EncModerate),
            _          => nameof(AppStrings.EncMild)
        };
}
