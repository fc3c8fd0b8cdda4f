/*
 * Holds settings for online booking: on/off and approval switches, how far ahead bookings may be
 * made in days and hours, whether new patients and doctor or service choices are allowed, and
 * message texts.
 */
namespace ValmeRex.Data.Models
{
    public class OnlineBookingConfig : BaseEntity
    {
        public bool IsEnabled { get; set; }
        public bool RequireApproval { get; set; }
        public int MaxDaysInAdvance { get; set; }
        public int MinHoursInAdvance { get; set; }
        public bool AllowNewPatients { get; set; }
        public bool ShowDoctorSelection { get; set; }
        public bool ShowServiceSelection { get; set; }
        /// <summary>
        /// Allowed services and blocked slots are kept as JSON strings.
        /// </summary>
        public string? AllowedServicesJson { get; set; }
        public string? BlockedTimeSlotsJson { get; set; }
        public string? WelcomeMessage { get; set; }
        public string? ConfirmationMessage { get; set; }
    }
}
