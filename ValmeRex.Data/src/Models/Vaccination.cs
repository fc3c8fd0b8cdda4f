namespace ValmeRex.Data.Models
{
    /// <summary>
    /// Recommended dose for a vaccine: dose N at age X months.
    /// </summary>
    public class VaccinationSchedule : BaseEntity
    {
        public Guid VaccineId { get; set; }
        public int DoseNumber { get; set; }
        /// <summary>
        /// Given in whole months: 18 means one and a half years.
        /// </summary>
        public int RecommendedAgeMonths { get; set; }
        /// <summary>Latest age at which a dose remains valid for catch-up, when applicable.</summary>
        public int? CatchUpAgeMonths { get; set; }
        public virtual Vaccine Vaccine { get; set; } = null!;
    }

    /// <summary>An administered immunization — one row per dose given.</summary>
    public class VaccinationRecord : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid VaccineId { get; set; }
        public int DoseNumber { get; set; }
        /// <summary>
        /// Uses the server's local date with a zero time, unlike the UtcNow defaults elsewhere, so
        /// the default date depends on the server's time zone.
        /// </summary>
        public DateTime AdministeredDate { get; set; } = DateTime.Today;
        public string? BatchNumber { get; set; }
        public string? Site { get; set; }                 // deltoid, thigh, etc.
        /// <summary>
        /// A free-text name kept alongside the optional employee link. Either or both may be null.
        /// </summary>
        public string? AdministeredBy { get; set; }
        public Guid? AdministeredByEmployeeId { get; set; }
        public string? Route { get; set; }                // IM, SC, Oral, Intranasal
        public DateTime? NextDoseDate { get; set; }
        public string? AdverseReaction { get; set; }
        public string? Notes { get; set; }

        public virtual Patient Patient { get; set; } = null!;
        public virtual Vaccine Vaccine { get; set; } = null!;
        public virtual Employee? AdministeredByEmployee { get; set; }
    }
}
