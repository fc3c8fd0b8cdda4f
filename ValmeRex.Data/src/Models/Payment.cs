/*
 * Records a payment against an invoice with amount, method, date, two reference strings and the
 * user who received it.
 */
namespace ValmeRex.Data.Models
{
    public class Payment : BaseEntity
    {
        public Guid InvoiceId { get; set; }
        public decimal Amount { get; set; }
        public PaymentMethod Method { get; set; }
        public DateTime PaymentDate { get; set; }
        public string? PaymentReference { get; set; }
        public string? TransactionReference { get; set; }
        /// <summary>
        /// Points at an AppUser, not an Employee.
        /// </summary>
        public Guid? ReceivedByUserId { get; set; }
        public string? Notes { get; set; }

        public Invoice Invoice { get; set; } = null!;
        public AppUser? ReceivedByUser { get; set; }
    }
}
