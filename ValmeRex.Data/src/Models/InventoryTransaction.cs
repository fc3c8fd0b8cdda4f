namespace ValmeRex.Data.Models;

/// <summary>
/// One stock movement of an InventoryItem, with the quantity on hand before and after it.
/// </summary>
public class InventoryTransaction : BaseEntity
{
    public Guid InventoryItemId { get; set; }
    public InventoryTransactionType Type { get; set; }
    public decimal Quantity { get; set; }
    public decimal QuantityBefore { get; set; }
    public decimal QuantityAfter { get; set; }
    public decimal? UnitCost { get; set; }
    public DateTime TransactionDate { get; set; }
    public string? ReferenceNumber { get; set; }
    public Guid? PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? PerformedBy { get; set; }
    public string? Notes { get; set; }

    public virtual InventoryItem? InventoryItem { get; set; }
    public virtual Patient? Patient { get; set; }
}
