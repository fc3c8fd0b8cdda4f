namespace ValmeRex.Data.Models
{
    /// <summary>
    /// A routine prenatal/antenatal clinic visit, linked to a pregnancy so it can
    /// be followed across many visits.
    /// </summary>
    public class AntenatalVisit : BaseEntity
    {
        public Guid PregnancyId { get; set; }
        public Pregnancy Pregnancy { get; set; } = null!;
        public Guid? ExaminationId { get; set; }
        /// <summary>
        /// Defaults to the moment the object is created, in UTC, so an unset visit date records
        /// creation time rather than staying empty.
        /// </summary>
        public DateTime VisitDate { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Not nullable, so an unset value reads as 0 weeks instead of unknown.
        /// </summary>
        public int GestationalWeeks { get; set; }
        public double? Weight { get; set; }
        public double? BloodPressureSys { get; set; }
        public double? BloodPressureDia { get; set; }
        public double? FundalHeight { get; set; }
        public int? FetalHeartRate { get; set; }
        public string? FetalPresentation { get; set; }
        public string? UrineProtein { get; set; }
        public string? UrineGlucose { get; set; }
        public double? Hemoglobin { get; set; }
        public string? Notes { get; set; }
        /// <summary>What to do at the next visit, when one is planned.</summary>
        public string? NextVisitPlan { get; set; }
    }
}
