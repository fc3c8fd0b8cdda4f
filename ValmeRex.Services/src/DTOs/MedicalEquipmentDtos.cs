/*
 * Read and create/update shapes for a piece of medical equipment, with identifying strings, the
 * AssetCondition enum, purchase data, and warranty and maintenance dates. Identifying strings
 * default to empty, while dates and purchase price are nullable.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class MedicalEquipmentDto
{
    public string AssetTag { get; set; } = string.Empty;
    public AssetCondition Condition { get; set; }
    public Guid Id { get; set; }
    /// <summary>
    /// Defaults to false in both shapes when not set.
    /// </summary>
    public bool IsActive { get; set; }
    public string Location { get; set; } = string.Empty;
    public string ManufacturerName { get; set; } = string.Empty;
    public string ModelNumber { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime? NextMaintenanceDate { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal? PurchasePrice { get; set; }
    public string SerialNumber { get; set; } = string.Empty;
    public DateTime? WarrantyExpiration { get; set; }
}

public class MedicalEquipmentCreateUpdateDto
{
    public string AssetTag { get; set; } = string.Empty;
    public AssetCondition Condition { get; set; }
    /// <summary>
    /// Nullable, unlike the read shape's non-null Id.
    /// </summary>
    public Guid? Id { get; set; }
    public bool IsActive { get; set; }
    public string Location { get; set; } = string.Empty;
    public string ManufacturerName { get; set; } = string.Empty;
    public string ModelNumber { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime? NextMaintenanceDate { get; set; }
    /// <summary>
    /// Notes exists only on the input shape and is not returned by the read shape.
    /// </summary>
    public string? Notes { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal? PurchasePrice { get; set; }
    public string SerialNumber { get; set; } = string.Empty;
    public DateTime? WarrantyExpiration { get; set; }
}
