namespace ValmeRex.Data.Models;

/// <summary>
/// Each row links one Examination to one IcdCode.
/// </summary>
public class ExaminationIcdCode : BaseEntity
{
    public Guid ExaminationId { get; set; }
    public Guid IcdCodeId { get; set; }
    public bool IsPrimary { get; set; }
    public string? Notes { get; set; }

    public virtual Examination Examination { get; set; }
    public virtual IcdCode IcdCode { get; set; }
}
