/*
 * One scheduled installment of a payment plan: its amount and due date, and once settled, the paid
 * date and the payment it links to.
 */
namespace ValmeRex.Data.Models
{
    public class PaymentPlanInstallment : BaseEntity
    {
        public Guid PaymentPlanId { get; set; }
        public int InstallmentNumber { get; set; }
        public decimal Amount { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime? PaidDate { get; set; }
        public Guid? PaymentId { get; set; }
        public InstallmentStatus Status { get; set; }

        public PaymentPlan PaymentPlan { get; set; } = null!;
    }
}
