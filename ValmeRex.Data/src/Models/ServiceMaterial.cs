namespace ValmeRex.Data.Models;

/// <summary>
/// An inventory item that a medical service consumes, in Quantity units per service.
/// </summary>
public class ServiceMaterial : BaseEntity
{
    public Guid MedicalServiceId { get; set; }
    public virtual MedicalService MedicalService { get; set; } = null!;
    public Guid InventoryItemId { get; set; }
    public virtual InventoryItem InventoryItem { get; set; } = null!;
    public decimal Quantity { get; set; }
}
