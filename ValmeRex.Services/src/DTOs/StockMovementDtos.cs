/*
 * Inputs for the three ways stock changes. Receiving carries unit cost, batch, expiry and
 * supplier. Issuing can be tied to a patient or examination. An adjustment sets the count outright
 * instead of adding or removing.
 */
namespace ValmeRex.Services.DTOs;

public class StockInDto
{
    public Guid InventoryItemId { get; set; }
    /// <summary>
    /// A decimal, so fractional quantities such as 2.5 can be received.
    /// </summary>
    public decimal Quantity { get; set; }
    public decimal UnitCost { get; set; }
    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string? Supplier { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? Notes { get; set; }
    public string? PerformedBy { get; set; }
}

public class StockOutDto
{
    public Guid InventoryItemId { get; set; }
    /// <summary>
    /// Also a decimal; StockOutDto carries no cost, unlike stock in.
    /// </summary>
    public decimal Quantity { get; set; }
    public Guid? PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? Notes { get; set; }
    public string? PerformedBy { get; set; }
}

/// <summary>
/// Sets the item's quantity to NewQuantity.
/// </summary>
public class StockAdjustmentDto
{
    public Guid InventoryItemId { get; set; }
    /// <summary>
    /// An absolute target, not a change: with 12 on hand, NewQuantity 10 leaves 10, not 22.
    /// </summary>
    public decimal NewQuantity { get; set; }
    public string? Notes { get; set; }
    public string? PerformedBy { get; set; }
}
