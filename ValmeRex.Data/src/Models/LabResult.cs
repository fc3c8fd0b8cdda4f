namespace ValmeRex.Data.Models;

public class LabResult : BaseEntity
{
    public Guid LabOrderId { get; set; }
    /// <summary>
    /// The catalogue investigation this test came from, if any.
    /// </summary>
    public Guid? InvestigationId { get; set; }
    /// <summary>
    /// The visit-level investigation row this result answers, if any.
    /// </summary>
    public Guid? VisitMedicalInvestigationId { get; set; }
    public string TestName { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? ResultValue { get; set; }
    public string? Unit { get; set; }
    public string? ReferenceRange { get; set; }
    public bool IsAbnormal { get; set; }
    public string? AbnormalFlag { get; set; }
    public string? Interpretation { get; set; }
    public LabResultStatus Status { get; set; }
    public Guid? ProcessedById { get; set; }
    public Guid? VerifiedById { get; set; }
    public DateTime? VerifiedAt { get; set; }

    public virtual LabOrder LabOrder { get; set; } = null!;
    public virtual Employee? ProcessedBy { get; set; }
    public virtual Employee? VerifiedBy { get; set; }
}
