/*
 * Captures a booking request submitted online, with contact details, preferred service, employee,
 * date and time, a reason, and its processing outcome.
 */
namespace ValmeRex.Data.Models
{
    public class OnlineBookingRequest : BaseEntity
    {
        /// <summary>
        /// PatientId is optional while PatientName is required, so a request can be held for
        /// someone with no patient record.
        /// </summary>
        public Guid? PatientId { get; set; }
        public string PatientName { get; set; } = string.Empty;
        public string? PatientPhone { get; set; }
        public string? PatientEmail { get; set; }
        public Guid? MedicalServiceId { get; set; }
        public Guid? PreferredEmployeeId { get; set; }
        public DateTime PreferredDate { get; set; }
        public TimeSpan? PreferredTime { get; set; }
        public string? Reason { get; set; }
        public string? Notes { get; set; }
        public OnlineBookingStatus Status { get; set; }
        public DateTime SubmittedAt { get; set; }
        public DateTime? ProcessedAt { get; set; }
        /// <summary>
        /// RejectionReason and ConfirmedBookingId are both optional and independent of Status in
        /// this class.
        /// </summary>
        public string? RejectionReason { get; set; }
        public Guid? ConfirmedBookingId { get; set; }

        public Patient? Patient { get; set; }
        public MedicalService? MedicalService { get; set; }
        public Employee? PreferredEmployee { get; set; }
    }
}
