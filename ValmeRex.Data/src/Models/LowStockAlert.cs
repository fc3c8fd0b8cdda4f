/*
 * Keeps its own item name and quantity figures for a low-stock alert on an inventory item, plus
 * when it was raised and whether and when it was acknowledged.
 */
namespace ValmeRex.Data.Models;

public class LowStockAlert : BaseEntity
{
    public Guid InventoryItemId { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public int CurrentQuantity { get; set; }
    public int ReorderThreshold { get; set; }
    public int ReorderQuantity { get; set; }
    public DateTime AlertDate { get; set; }
    public bool IsAcknowledged { get; set; }
    public DateTime? AcknowledgedAt { get; set; }

    public virtual InventoryItem? InventoryItem { get; set; }
}
