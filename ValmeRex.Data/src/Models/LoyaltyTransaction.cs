/*
 * Records one change to a loyalty account's points, with its type, description, a reference code
 * and optional invoice and booking ids.
 */
namespace ValmeRex.Data.Models;

public class LoyaltyTransaction : BaseEntity
{
    public Guid LoyaltyAccountId { get; set; }
    public LoyaltyTransactionType Type { get; set; }
    public int Points { get; set; }
    public string? Description { get; set; }
    public string? ReferenceCode { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? BookingId { get; set; }
    public DateTime TransactionDate { get; set; }

    public virtual LoyaltyAccount? LoyaltyAccount { get; set; }
}
