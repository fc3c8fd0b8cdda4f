namespace ValmeRex.Data.Models
{
    /// <summary>
    /// Booking configuration stored as a JSON column on ClinicProfile.
    /// Controls scheduling behavior specific to the clinic type.
    /// </summary>
    public class BookingConfig
    {
        /// <summary>Default appointment slot duration in minutes (e.g. 15, 20, 30, 45, 60).</summary>
        public int DefaultSlotMinutes { get; set; } = 15;

        /// <summary>Named slot types available for this clinic.
        /// e.g. Standard (30 min), Long (60 min), Emergency (10 min).</summary>
        public List<SlotTypeConfig> SlotTypes { get; set; } = new();

        /// <summary>Maximum number of patients the doctor sees per day.</summary>
        public int MaxDailyBookings { get; set; }

        /// <summary>Whether walk-in patients (no prior booking) are allowed.</summary>
        public bool AllowWalkIns { get; set; } = true;

        /// <summary>Optional break times during the day, e.g. ["12:00-13:00","16:00-16:15"].</summary>
        public List<string> BreakTimes { get; set; } = new();

        /// <summary>Extra buffer minutes injected between consecutive appointments
        /// (e.g. 15 min buffer for an imaging machine to clean up).</summary>
        public int BufferMinutes { get; set; }

        /// <summary>Clinic opening time, e.g. "09:00".</summary>
        public string? OpeningTime { get; set; }

        /// <summary>Clinic closing time, e.g. "17:00".</summary>
        public string? ClosingTime { get; set; }
    }

    /// <summary>A named appointment slot type with its duration. E.g. Standard (30 min).</summary>
    public class SlotTypeConfig
    {
        /// <summary>Slot name, e.g. "Standard", "Long", "Emergency".</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Duration in minutes for this slot type.</summary>
        public int DurationMinutes { get; set; }
    }
}
