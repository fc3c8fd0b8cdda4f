namespace ValmeRex.Services.DTOs;

/// <summary>
/// Priority and Status are member names of LabOrderPriority and LabOrderStatus; an unknown name
/// keeps the stored value.
/// </summary>
public class UpdateLabOrderDto
{
    public Guid Id { get; set; }
    public string? Priority { get; set; }
    public string? Status { get; set; }
    public string? ClinicalNotes { get; set; }
    public DateTime? CollectionDate { get; set; }
    public string? ExternalLabReference { get; set; }
}

/// <summary>
/// Status is a LabResultStatus member name; an unknown name keeps the stored value.
/// </summary>
public class UpdateLabResultDto
{
    public Guid Id { get; set; }
    public string? ResultValue { get; set; }
    public string? Interpretation { get; set; }
    public bool IsAbnormal { get; set; }
    public string? AbnormalFlag { get; set; }
    public string? Status { get; set; }
}

public class VerifyLabResultDto
{
    public Guid Id { get; set; }
    public Guid? VerifiedById { get; set; }
    /// <summary>Null keeps the stored interpretation.</summary>
    public string? Interpretation { get; set; }
}
