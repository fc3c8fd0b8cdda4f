/*
 * Reads back one online payment. It holds the amount and currency, the gateway and its transaction
 * id, the payment method, the last four digits, the status, start and completion times, and an
 * optional invoice.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class OnlinePaymentDto
{
    public decimal Amount { get; set; }
    /// <summary>
    /// CompletedAt is nullable, while InitiatedAt always holds a value.
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    public string Currency { get; set; } = string.Empty;
    public string Gateway { get; set; } = string.Empty;
    public string GatewayTransactionId { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public DateTime InitiatedAt { get; set; }
    public Guid? InvoiceId { get; set; }
    /// <summary>
    /// Only the last four digits are held, never a full number.
    /// </summary>
    public string Last4Digits { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
