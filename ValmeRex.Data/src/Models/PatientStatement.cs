/*
 * Records a billing statement for a patient over a period, with totals of charges and payments,
 * balance due, status and how and when it was sent.
 */
namespace ValmeRex.Data.Models
{
    public class PatientStatement : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string StatementNumber { get; set; } = string.Empty;
        public DateTime StatementDate { get; set; }
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
        public decimal TotalCharges { get; set; }
        public decimal TotalPayments { get; set; }
        /// <summary>
        /// Stored; no code here subtracts payments from charges.
        /// </summary>
        public decimal BalanceDue { get; set; }
        public StatementStatus Status { get; set; }
        public DateTime? SentDate { get; set; }
        public string? SentMethod { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
