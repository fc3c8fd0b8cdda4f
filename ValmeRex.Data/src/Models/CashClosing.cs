/*
 * Closes out cash for a date and an optional branch, holding lines for payment methods plus who
 * closed and reopened it.
 */
namespace ValmeRex.Data.Models;

public class CashClosing : BaseEntity
{
    public DateTime Date { get; set; }
    public Guid? BranchId { get; set; }
    /// <summary>
    /// Nullable, as is ReopenedByUserId, so a closing need not have been reopened.
    /// </summary>
    public DateTime? ReopenedAt { get; set; }
    public ICollection<CashClosingLine> Lines { get; set; } = new List<CashClosingLine>();
    public Guid? ClosedByUserId { get; set; }
    public string? ClosedByName { get; set; }
    public DateTime ClosedAt { get; set; }
    public string? Notes { get; set; }
    public Guid? ReopenedByUserId { get; set; }
}
