using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Components.Examination;

/// <summary>
/// Lightweight view-model returned by the prescription <c>MudAutocomplete</c>
/// search so both <see cref="MedicationDto"/> hits and
/// <see cref="PrescriptionTemplateDto"/> hits can live in one result list.
/// </summary>
/// <param name="Medication">Set for a medication hit.</param>
/// <param name="Template">Set for a template hit.</param>
public sealed record PrescriptionPick(MedicationDto? Medication, PrescriptionTemplateDto? Template)
{
    /// <summary>
    /// When both are set, the template's name wins. When neither is set, the result is empty.
    /// </summary>
    public string Text => Template?.Name ?? Medication?.Name ?? string.Empty;
}
