/*
 * Maps a barcode value and type to any entity by an EntityType name and EntityId, with an active
 * flag and a scan time.
 */
namespace ValmeRex.Data.Models;

public class BarcodeRegistration : BaseEntity
{
    public bool IsActive { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string BarcodeValue { get; set; } = string.Empty;
    public string? BarcodeType { get; set; }
    public DateTime? ScannedAt { get; set; }
}
