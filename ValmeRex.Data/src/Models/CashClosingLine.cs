/*
 * One payment method's expected and counted amounts within a cash closing, and the difference
 * between them is not stored.
 */
namespace ValmeRex.Data.Models;

public class CashClosingLine : BaseEntity
{
    public CashClosing CashClosing { get; set; } = null!;
    public PaymentMethod Method { get; set; }
    public decimal Expected { get; set; }
    public decimal Counted { get; set; }
    public Guid CashClosingId { get; set; }
}
