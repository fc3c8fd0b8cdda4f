/*
 * Carries payments between the service layer and its callers. PaymentDto is the read shape, with
 * identifiers, the payment date, references and display names. PaymentCreateDto is the smaller
 * input shape, which leaves out Id, PaymentDate, PaymentReference and the display names.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PaymentDto
{
    public decimal Amount { get; set; }
    public Guid Id { get; set; }
    public Guid InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public PaymentMethod Method { get; set; }
    public string? Notes { get; set; }
    public DateTime PaymentDate { get; set; }
    public string PaymentReference { get; set; } = string.Empty;
    public string? ReceivedByUserName { get; set; }
    public string TransactionReference { get; set; } = string.Empty;
}

public class PaymentCreateDto
{
    public decimal Amount { get; set; }
    public Guid InvoiceId { get; set; }
    public PaymentMethod Method { get; set; }
    public string? Notes { get; set; }
    public string TransactionReference { get; set; } = string.Empty;
}
