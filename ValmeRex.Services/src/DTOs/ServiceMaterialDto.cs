namespace ValmeRex.Services.DTOs;

/// <summary>
/// An inventory item a medical service uses, Quantity units per service.
/// </summary>
public class ServiceMaterialDto
{
    public Guid InventoryItemId { get; set; }
    public string? ItemName { get; set; }
    public string? Unit { get; set; }
    public decimal Quantity { get; set; }
}
