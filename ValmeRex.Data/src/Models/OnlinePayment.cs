/*
 * Tracks a payment made through an online gateway for a patient, optionally against an invoice,
 * with amount, currency, status, gateway transaction id and start and finish times.
 */
namespace ValmeRex.Data.Models
{
    public class OnlinePayment : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? InvoiceId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Currency and Gateway default to empty strings, not null.
        /// </summary>
        public string Currency { get; set; } = string.Empty;
        public string Gateway { get; set; } = string.Empty;
        public string? PaymentMethod { get; set; }
        public OnlinePaymentStatus Status { get; set; }
        public string? GatewayTransactionId { get; set; }
        public string? Last4Digits { get; set; }
        public DateTime InitiatedAt { get; set; }
        public DateTime? CompletedAt { get; set; }

        public Patient Patient { get; set; } = null!;
        public Invoice? Invoice { get; set; }
    }
}
