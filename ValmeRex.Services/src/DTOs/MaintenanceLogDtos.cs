/*
 * Read and create shapes for an equipment maintenance entry; the create shape omits Id and
 * EquipmentName, so the equipment is named only by MedicalEquipmentId. Cost and NextDueDate are
 * optional.
 */
namespace ValmeRex.Services.DTOs;

public class MaintenanceLogDto
{
    public decimal? Cost { get; set; }
    public string? Description { get; set; }
    public string EquipmentName { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public DateTime MaintenanceDate { get; set; }
    public string MaintenanceType { get; set; } = string.Empty;
    public Guid MedicalEquipmentId { get; set; }
    public DateTime? NextDueDate { get; set; }
    /// <summary>
    /// Free text defaulting to empty rather than an employee id.
    /// </summary>
    public string PerformedBy { get; set; } = string.Empty;
}

public class MaintenanceLogCreateDto
{
    public decimal? Cost { get; set; }
    public string? Description { get; set; }
    public DateTime MaintenanceDate { get; set; }
    public string MaintenanceType { get; set; } = string.Empty;
    public Guid MedicalEquipmentId { get; set; }
    public DateTime? NextDueDate { get; set; }
    public string PerformedBy { get; set; } = string.Empty;
}
