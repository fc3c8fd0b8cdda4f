/*
 * Describes an electronic signature attached to any record through an EntityType string and an
 * EntityId, with an optional signing user and patient. The create shape also accepts signature
 * data, an IP address and device info, which the read shape does not return.
 */
namespace ValmeRex.Services.DTOs;

public class ElectronicSignatureDto
{
    public Guid Id { get; set; }
    public Guid? SignedByUserId { get; set; }
    public Guid? PatientId { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string SignerName { get; set; } = string.Empty;
    public string? SignerRole { get; set; }
    public string Method { get; set; } = string.Empty;
    public DateTime SignedAt { get; set; }
    /// <summary>
    /// Only the read shape has this flag; it defaults to false.
    /// </summary>
    public bool IsValid { get; set; }
    public string? Notes { get; set; }
}

public class ElectronicSignatureCreateDto
{
    public string EntityType { get; set; } = string.Empty;
    public string Method { get; set; } = string.Empty;
    public Guid? SignedByUserId { get; set; }
    public Guid? PatientId { get; set; }
    public Guid EntityId { get; set; }
    public string SignerName { get; set; } = string.Empty;
    public string? SignerRole { get; set; }
    public string? SignatureData { get; set; }
    public string? IpAddress { get; set; }
    public string? DeviceInfo { get; set; }
    public string? Notes { get; set; }
}
