using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Patient;

/// <summary>
/// The patient's medical-history block: allergy chips, the anticoagulant /
/// bisphosphonate / smoker / pregnancy / breastfeeding flags, the anticoagulant's
/// name, pregnancy weeks for a pregnant patient, current medications, other
/// conditions, the national ID and, for a minor, the guardian row. It edits
/// <see cref="History"/> (<see cref="PatientMedicalHistoryDto"/>) in place.
/// See ValmeRex.Shared.UI/Components/Patient/MedicalHistoryFields.razor for markup.
/// </summary>
public partial class MedicalHistoryFields
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>The editable fields — edited in place.</summary>
    [Parameter][EditorRequired] public PatientMedicalHistoryDto History { get; set; } = new();

    /// <summary>
    /// Whether the pregnancy group (pregnancy, pregnancy weeks, breastfeeding)
    /// renders. Default <c>true</c>.
    /// </summary>
    [Parameter] public bool ShowPregnancy { get; set; } = true;

    /// <summary>
    /// When the patient is minor, shows the guardian row (name / phone /
    /// relationship) under the national ID. <see cref="IsMinor"/> is the
    /// caller's decision (usually age-based) — the card itself has no DOB
    /// field. Guardian fields write back to the three flat dto members.
    /// </summary>
    [Parameter] public bool IsMinor { get; set; }

    /// <summary>Marks the guardian name as required.</summary>
    [Parameter] public bool GuardianRequired { get; set; }

    /// <summary>
    /// Text in the allergy box. It reaches History.Allergies only through AddAllergy.
    /// </summary>
    private string? _newAllergy;

    /// <summary>
    /// Trimmed and case-insensitively deduped, so re-entry can't pile up
    /// "Drug" "drug" "DRUG".
    /// </summary>
    private void AddAllergy()
    {
        // Trim turns whitespace-only input into an empty string, which is skipped below just like
        // null.
        var value = _newAllergy?.Trim();
        if (!string.IsNullOrEmpty(value) &&
            !History.Allergies.Contains(value, StringComparer.OrdinalIgnoreCase))
        {
            History.Allergies.Add(value);
        }

        // The box is cleared even when nothing was added, whether the entry was blank or a
        // duplicate, so every Enter, comma or click resets it.
        _newAllergy = null;
    }

    /// <summary>Enter, NumpadEnter or a comma adds the typed allergy.</summary>
    private void OnAllergyKey(KeyboardEventArgs e)
    {
        if (e.Key is "Enter" or "NumpadEnter" or ",") AddAllergy();
    }
}
