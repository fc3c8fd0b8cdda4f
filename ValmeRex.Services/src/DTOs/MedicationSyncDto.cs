/*
 * Shapes a medication record for synchronisation and derives from SyncEntityBase. It has
 * MedicationDto's catalogue fields plus a tenant, creation and modification times, a deleted flag
 * and a version number.
 */
namespace ValmeRex.Services.DTOs;

public class MedicationSyncDto : SyncEntityBase
{
    public DateTime CreatedAt { get; set; }
    public string DosageForm { get; set; } = string.Empty;
    public string GenericName { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// IsDeleted marks a removed record while the record still carries all its fields.
    /// </summary>
    public bool IsDeleted { get; set; }
    public string Manufacturer { get; set; } = string.Empty;
    public Guid? MedicationTypeId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string Strength { get; set; } = string.Empty;
    public Guid? TenantId { get; set; }
    public int Version { get; set; }
}
