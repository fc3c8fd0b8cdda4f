namespace ValmeRex.Data.Models;

public class ElectronicSignature : BaseEntity
{
    public Guid? PatientId { get; set; }
    public SignatureEntityType EntityType { get; set; }
    public Guid EntityId { get; set; }
    public string SignerName { get; set; } = string.Empty;
    public string? SignerRole { get; set; }
    public Guid? SignedByUserId { get; set; }
    public SignatureMethod Method { get; set; }
    public string? SignatureData { get; set; }
    /// <summary>
    /// A hash over the signed content, the signature and the patient, to detect later changes.
    /// </summary>
    public string? HashValue { get; set; }
    public DateTime SignedAt { get; set; }
    public string? IpAddress { get; set; }
    public string? DeviceInfo { get; set; }
    public bool IsValid { get; set; }
    public string? Notes { get; set; }
}
