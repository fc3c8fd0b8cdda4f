namespace ValmeRex.Data.Models
{
    public class Booking : BaseEntity
    {
        /// <summary>
        /// Defaults to the local date at construction, with a midnight time; StartDate and EndDate
        /// are separate nullable values and are not kept in step with it.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Today;

        public Booking()
        {
            // Initialised so that a new Booking can take examinations without a null check.
            Examinations = new List<Examination>();
        }

        public Guid? PatientId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int Number { get; set; }
        public int EnterNumber { get; set; }
        /// <summary>
        /// Nullable, so it holds three states: true, false or not set.
        /// </summary>
        public bool? Confirmed { get; set; }
        public bool IsAbsent { get; set; }
        public bool IsExamined { get; set; }
        public bool IsAssistChecked { get; set; }
        public BookingType BookingType { get; set; }
        public int? DurationMinutes { get; set; }

        /// <summary>The specific area, room, or device for this booking (e.g. Radiology Room 1, Ultrasound).</summary>
        public Guid? ResourceId { get; set; }
        public virtual BookingResource? Resource { get; set; }

        /// <summary>The primary practitioner for this booking (e.g. orthodontist, physio therapist).</summary>
        public Guid? DoctorEmployeeId { get; set; }
        public virtual Employee? Doctor { get; set; }

        /// <summary>The branch/location where this booking occurs.</summary>
        public Guid? BranchId { get; set; }

        /// <summary>
        /// Null when the booking is not part of a treatment series.
        /// </summary>
        public Guid? TreatmentSeriesId { get; set; }
        public virtual TreatmentSeries? TreatmentSeries { get; set; }

        /// <summary>For future patterns (e.g. Imaging): "Urgent", "Routine", "Contrast Required".</summary>
        public string? SlotType { get; set; }

        public virtual Patient? Patient { get; set; }
        public virtual ICollection<Examination> Examinations { get; set; }
    }
}
