/*
 * Records a billing package bought by a patient, with purchase and expiry dates, total and
 * remaining sessions and status.
 */
namespace ValmeRex.Data.Models
{
    public class PatientPackage : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid PackageId { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int TotalSessions { get; set; }
        /// <summary>
        /// A plain stored count; nothing here changes it when sessions are used.
        /// </summary>
        public int RemainingSessions { get; set; }
        public PackageStatus Status { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public BillingPackage Package { get; set; } = null!;
    }
}
