/*
 * A prior authorization request for a patient's service code, with submitted, approved and expiry
 * dates and approved units against used units.
 */
namespace ValmeRex.Data.Models
{
    public class PriorAuthorization : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? InsurancePlanId { get; set; }
        public string? AuthorizationNumber { get; set; }
        public string ServiceCode { get; set; } = string.Empty;
        public string? ServiceDescription { get; set; }
        public PriorAuthStatus Status { get; set; }
        public DateTime? SubmittedDate { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// ApprovedUnits is nullable while UsedUnits is not, so UsedUnits starts at 0 on a new
        /// instance.
        /// </summary>
        public int? ApprovedUnits { get; set; }
        public int UsedUnits { get; set; }
        public string? DenialReason { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
