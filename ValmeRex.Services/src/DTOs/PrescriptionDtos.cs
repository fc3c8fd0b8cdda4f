/*
 * Prescription lines in two shapes. PrescriptionDto is for display and carries the medication and
 * usage names next to their ids. PrescriptionSyncDto is for sync and adds tenant, examination,
 * creation and modification times, an IsDeleted flag and a Version counter.
 */
namespace ValmeRex.Services.DTOs;

public class PrescriptionDto
{
    public int Duration { get; set; }
    public Guid Id { get; set; }
    public Guid? MedicationId { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    public Guid? MedicationUsageId { get; set; }
    public string MedicationUsageName { get; set; } = string.Empty;
    public string? Notes { get; set; }
}

public class PrescriptionSyncDto : SyncEntityBase
{
    public DateTime CreatedAt { get; set; }
    public int Duration { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid Id { get; set; }
    public bool IsDeleted { get; set; }
    public Guid? MedicationId { get; set; }
    public Guid? MedicationUsageId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string? Notes { get; set; }
    public Guid? TenantId { get; set; }
    public int Version { get; set; }
}
