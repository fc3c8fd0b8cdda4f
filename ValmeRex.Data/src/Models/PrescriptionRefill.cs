/*
 * One refill request for an e-prescription and its patient, numbered by RefillNumber, with
 * requested, approved and dispensed dates.
 */
namespace ValmeRex.Data.Models
{
    public class PrescriptionRefill : BaseEntity
    {
        public Guid EPrescriptionId { get; set; }
        public Guid PatientId { get; set; }
        public int RefillNumber { get; set; }
        public DateTime RequestedDate { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public DateTime? DispensedDate { get; set; }
        public RefillStatus Status { get; set; }
        /// <summary>
        /// DenialReason and IsAutoApproved record how the request was decided.
        /// </summary>
        public string? DenialReason { get; set; }
        public bool IsAutoApproved { get; set; }
        public string? Notes { get; set; }

        public EPrescription EPrescription { get; set; } = null!;
        public Patient Patient { get; set; } = null!;
    }
}
