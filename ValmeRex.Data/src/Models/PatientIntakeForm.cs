/*
 * One intake form sent to a patient from a template, optionally for a booking, with status, sent,
 * expiry and completion dates, and the answers as JSON text.
 */
namespace ValmeRex.Data.Models
{
    public class PatientIntakeForm : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid IntakeFormTemplateId { get; set; }
        public Guid? BookingId { get; set; }
        public IntakeFormStatus Status { get; set; }
        public DateTime SentDate { get; set; }
        public DateTime? ExpiresDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string? ResponsesJson { get; set; }

        public Patient Patient { get; set; } = null!;
        public IntakeFormTemplate IntakeFormTemplate { get; set; } = null!;
    }
}
