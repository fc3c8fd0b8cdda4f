/*
 * Splits an invoice's amount for a patient into installments, with installment amount, count, days
 * between them, start date and status, plus the installment rows.
 */
namespace ValmeRex.Data.Models
{
    public class PaymentPlan : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid InvoiceId { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Stored, not computed from TotalAmount and NumberOfInstallments here.
        /// </summary>
        public decimal InstallmentAmount { get; set; }
        public int NumberOfInstallments { get; set; }
        public int DaysBetweenInstallments { get; set; }
        public DateTime StartDate { get; set; }
        public PaymentPlanStatus Status { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public ICollection<PaymentPlanInstallment> Installments { get; set; } = new List<PaymentPlanInstallment>();
    }
}
