/*
 * Stores how a patient wants to be contacted: preferred channel and language, per-topic permission
 * flags, a WhatsApp opt-in, quiet hours and consent with its date.
 */
namespace ValmeRex.Data.Models
{
    public class PatientCommunicationPreference : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string PreferredChannel { get; set; } = string.Empty;
        public string PreferredLanguage { get; set; } = string.Empty;
        /// <summary>
        /// Every Allow flag defaults to false.
        /// </summary>
        public bool AllowAppointmentReminders { get; set; }
        public bool AllowLabResultNotifications { get; set; }
        public bool AllowBillingNotifications { get; set; }
        public bool AllowHealthTips { get; set; }
        public bool AllowSurveyInvitations { get; set; }
        public bool OptInWhatsApp { get; set; }
        /// <summary>
        /// Quiet hours are strings, not times, so their format is not checked here.
        /// </summary>
        public string? QuietHoursStart { get; set; }
        public string? QuietHoursEnd { get; set; }
        public string? Notes { get; set; }
        public bool ConsentGiven { get; set; }
        public DateTime? ConsentDate { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
