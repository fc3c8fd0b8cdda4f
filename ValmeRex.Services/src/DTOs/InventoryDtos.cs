/*
 * Shapes for stock: items with two derived alert flags, transactions recording quantity before and
 * after each movement, aggregate stats holding the alert lists, and a separate low-stock alert
 * keyed on integer quantities. Item quantities and costs are decimals, while LowStockAlertDto uses
 * ints. Collections start empty, never null.
 */
namespace ValmeRex.Services.DTOs;

public class InventoryItemDto
{
    public Guid Id { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? Unit { get; set; }
    public decimal CurrentQuantity { get; set; }
    public decimal MinimumQuantity { get; set; }
    /// <summary>At or below the minimum, as the inventory stats count low stock.</summary>
    public bool IsLowStock => CurrentQuantity <= MinimumQuantity;
    public decimal? MaximumQuantity { get; set; }
    public decimal UnitCost { get; set; }
    public decimal? SellingPrice { get; set; }
    public string? Supplier { get; set; }
    public string? Location { get; set; }
    public DateTime? ExpiryDate { get; set; }
    /// <summary>Expires within 30 days or has expired, as the inventory stats' expiry alerts.</summary>
    public bool IsExpiringSoon => ExpiryDate.HasValue && ExpiryDate.Value <= DateTime.Now.AddDays(30);
    public string? BatchNumber { get; set; }
    public bool IsActive { get; set; }
    public bool RequiresPrescription { get; set; }
}

public class InventoryTransactionDto
{
    public Guid Id { get; set; }
    public Guid InventoryItemId { get; set; }
    public string? ItemName { get; set; }
    public string Type { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal? UnitCost { get; set; }
    /// <summary>
    /// QuantityBefore and QuantityAfter are stored, not derived from Quantity, so nothing in this
    /// type keeps them consistent with it.
    /// </summary>
    public decimal QuantityBefore { get; set; }
    public decimal QuantityAfter { get; set; }
    public DateTime TransactionDate { get; set; }
    public string? Notes { get; set; }
    public string? ReferenceNumber { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PerformedBy { get; set; }
}

public class InventoryStatsDto
{
    public int TotalItems { get; set; }
    public int ActiveItems { get; set; }
    public int LowStockItems { get; set; }
    public int ExpiringSoonItems { get; set; }
    public int ExpiredItems { get; set; }
    public decimal TotalStockValue { get; set; }
    public List<CategoryStockDto> StockByCategory { get; set; } = new();
    /// <summary>
    /// Filled with full item shapes, so each alert also carries IsLowStock and IsExpiringSoon.
    /// </summary>
    public List<InventoryItemDto> LowStockAlerts { get; set; } = new();
    public List<InventoryItemDto> ExpiryAlerts { get; set; } = new();
}

public class LowStockAlertDto
{
    public Guid Id { get; set; }
    public string ItemName { get; set; } = string.Empty;
    public int CurrentQuantity { get; set; }
    public int ReorderThreshold { get; set; }
    /// <summary>
    /// Example: threshold 10 and current 4 give 6; current 12 gives -2, so a negative value means
    /// stock is above the threshold.
    /// </summary>
    public int Deficit => ReorderThreshold - CurrentQuantity;
    public int ReorderQuantity { get; set; }
    public bool IsAcknowledged { get; set; }
    public DateTime AlertDate { get; set; }
}
