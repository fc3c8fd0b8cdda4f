namespace ValmeRex.Data.Models;

/// <summary>
/// The charted state of one tooth of a patient, with the procedures done on it.
/// </summary>
public class ToothRecord : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    /// <summary>Tooth number as charted, e.g. "16" or "55".</summary>
    public string ToothNumber { get; set; } = string.Empty;
    public ToothCondition Condition { get; set; }
    /// <summary>Normalized surface letters (M, O, I, D, B, L).</summary>
    public string? AffectedSurfaces { get; set; }
    public string? Notes { get; set; }
    public DateTime LastExaminedDate { get; set; }

    public virtual ICollection<DentalProcedure> Procedures { get; set; } = new List<DentalProcedure>();
}
