/*
 * Shapes a patient record for synchronisation and derives from SyncEntityBase. It has
 * PatientCreateUpdateDto's fields plus a tenant, creation and modification times, a deleted flag
 * and a version number.
 */
namespace ValmeRex.Services.DTOs;

public class PatientSyncDto : SyncEntityBase
{
    public string? Address { get; set; }
    /// <summary>
    /// BirthDate is nullable here, unlike on PatientDto and PatientCreateUpdateDto.
    /// </summary>
    public DateTime? BirthDate { get; set; }
    public Guid? BloodTypeId { get; set; }
    public List<Guid> ChronicIds { get; set; } = new();
    public string Code { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public Guid? GenderId { get; set; }
    /// <summary>
    /// Id is non-nullable here, while it is nullable on PatientCreateUpdateDto.
    /// </summary>
    public Guid Id { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone01 { get; set; } = string.Empty;
    public string Phone02 { get; set; } = string.Empty;
    public string Phone03 { get; set; } = string.Empty;
    public Guid? TenantId { get; set; }
    public int Version { get; set; }
}
