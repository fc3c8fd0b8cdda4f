namespace ValmeRex.Data.Models;

/// <summary>
/// A billing code line of an examination: a CPT procedure code and/or an ICD diagnosis code.
/// </summary>
public class EncounterCode : BaseEntity
{
    public Guid ExaminationId { get; set; }
    public Guid? CptCodeId { get; set; }
    public Guid? IcdCodeId { get; set; }
    public string? Modifier { get; set; }
    public int Units { get; set; } = 1;
    public string? Notes { get; set; }

    public virtual Examination Examination { get; set; } = null!;
    public virtual CptCode? CptCode { get; set; }
    public virtual IcdCode? IcdCode { get; set; }
}
