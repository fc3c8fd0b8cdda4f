/*
 * Records one stock item with its current, minimum and optional maximum quantity, unit cost and
 * optional selling price, supplier, batch and expiry details, as plain values with no behaviour.
 */
namespace ValmeRex.Data.Models;

public class InventoryItem : NamedEntity
{
    public string? Code { get; set; }
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? Unit { get; set; }
    /// <summary>
    /// Quantities are decimal, so fractional units can be held.
    /// </summary>
    public decimal CurrentQuantity { get; set; }
    public decimal MinimumQuantity { get; set; }
    public decimal? MaximumQuantity { get; set; }
    public decimal UnitCost { get; set; }
    public decimal? SellingPrice { get; set; }
    public string? Supplier { get; set; }
    public string? Location { get; set; }
    public string? BatchNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public bool RequiresPrescription { get; set; }
    public bool IsActive { get; set; } = true;
}
