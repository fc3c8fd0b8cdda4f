/*
 * Holds background health details for a patient: national id, guardian contact, pregnancy and
 * breastfeeding, smoking, anticoagulant and bisphosphonate use, current medications, other
 * conditions and when it was last reviewed.
 */
namespace ValmeRex.Data.Models
{
    public class PatientMedicalHistory : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string? NationalId { get; set; }
        public string? GuardianName { get; set; }
        public string? GuardianPhone { get; set; }
        public string? GuardianRelation { get; set; }
        public bool IsPregnant { get; set; }
        /// <summary>
        /// Nullable and independent of IsPregnant in this class.
        /// </summary>
        public int? PregnancyWeeks { get; set; }
        public bool IsBreastfeeding { get; set; }
        public bool Smokes { get; set; }
        public bool TakesAnticoagulants { get; set; }
        public string? AnticoagulantName { get; set; }
        public bool TakesBisphosphonates { get; set; }
        public string? CurrentMedications { get; set; }
        public string? OtherConditions { get; set; }
        public DateTime? LastReviewedAt { get; set; }
    }
}
