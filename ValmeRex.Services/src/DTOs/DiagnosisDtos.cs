/*
 * Defines a diagnosis for display, plus a sync shape that extends SyncEntityBase. The sync shape
 * adds creation and modification times, a deletion flag, a tenant and a version number.
 */
namespace ValmeRex.Services.DTOs;

public class DiagnosisDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IcdCode { get; set; }
}

public class DiagnosisSyncDto : SyncEntityBase
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? IcdCode { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public bool IsDeleted { get; set; }
    public Guid? TenantId { get; set; }
    public int Version { get; set; }
}
