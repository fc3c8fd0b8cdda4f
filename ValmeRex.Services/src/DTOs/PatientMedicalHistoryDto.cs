/*
 * Holds a patient's medical history answers. These cover allergies, current medications, pregnancy
 * and breastfeeding, smoking, anticoagulant and bisphosphonate use, guardian details, national id
 * and when the answers were last reviewed.
 */
namespace ValmeRex.Services.DTOs;

public class PatientMedicalHistoryDto
{
    public List<string> Allergies { get; set; } = new();
    /// <summary>
    /// AnticoagulantName is kept apart from TakesAnticoagulants, and nothing here links the two.
    /// </summary>
    public string AnticoagulantName { get; set; } = string.Empty;
    public string CurrentMedications { get; set; } = string.Empty;
    public string GuardianName { get; set; } = string.Empty;
    public string? GuardianPhone { get; set; }
    public string GuardianRelation { get; set; } = string.Empty;
    public bool IsBreastfeeding { get; set; }
    public bool IsPregnant { get; set; }
    public DateTime? LastReviewedAt { get; set; }
    public string NationalId { get; set; } = string.Empty;
    public string OtherConditions { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    /// <summary>
    /// PregnancyWeeks is nullable and is not tied to IsPregnant here.
    /// </summary>
    public int? PregnancyWeeks { get; set; }
    public bool Smokes { get; set; }
    public bool TakesAnticoagulants { get; set; }
    public bool TakesBisphosphonates { get; set; }
}
