using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// An investigation ordered in an examination, with its result once known.
/// </summary>
public class VisitMedicalInvestigation : BaseEntity
{
    public Guid ExaminationId { get; set; }
    public virtual Examination Examination { get; set; } = null!;
    public Guid InvestigationId { get; set; }
    public virtual MedicalInvestigation Investigation { get; set; } = null!;

    [MaxLength(500)]
    public string? Result { get; set; }

    [MaxLength(1000)]
    public string? Notes { get; set; }

    public LabOrderPriority Priority { get; set; }
}
