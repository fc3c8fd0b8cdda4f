/*
 * Tracks one lab order for a patient from ordering through collection to result, with priority,
 * status, clinical notes and total cost, and links the results recorded against it.
 */
namespace ValmeRex.Data.Models;

public class LabOrder : BaseEntity
{
    public string OrderNumber { get; set; } = string.Empty;
    public Guid PatientId { get; set; }
    /// <summary>
    /// Optional examination id; no navigation property goes with it here.
    /// </summary>
    public Guid? ExaminationId { get; set; }
    public Guid? OrderedById { get; set; }
    public DateTime OrderDate { get; set; }
    public DateTime? CollectionDate { get; set; }
    public DateTime? ResultDate { get; set; }
    public LabOrderPriority Priority { get; set; }
    public LabOrderStatus Status { get; set; }
    public string? ClinicalNotes { get; set; }
    public string? ExternalLabReference { get; set; }
    public decimal TotalCost { get; set; }

    /// <summary>
    /// Declared non-nullable but starts as null!, so it holds a value only once assigned.
    /// </summary>
    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee? OrderedBy { get; set; }
    public virtual ICollection<LabResult> LabResults { get; set; } = new List<LabResult>();
}
