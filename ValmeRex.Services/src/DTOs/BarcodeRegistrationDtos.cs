/*
 * Input for registering a barcode against an entity, and the stored registration read back with
 * its active flag and scan time.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BarcodeRegistrationCreateDto
{
    public string BarcodeValue { get; set; } = string.Empty;
    public string? BarcodeType { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
}

public class BarcodeRegistrationDto
{
    public Guid Id { get; set; }
    public string BarcodeValue { get; set; } = string.Empty;
    public string? BarcodeType { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    /// <summary>
    /// IsActive defaults to false and ScannedAt stays null until set.
    /// </summary>
    public bool IsActive { get; set; }
    public DateTime? ScannedAt { get; set; }
}
