/*
 * One step of a treatment protocol, placed by StepOrder and timed DaysFromStart days in. For
 * example, 14 means two weeks after the start.
 */
namespace ValmeRex.Data.Models;

public class TreatmentProtocolStep : BaseEntity
{
    public Guid TreatmentProtocolId { get; set; }
    public virtual TreatmentProtocol TreatmentProtocol { get; set; } = null!;
    public int StepOrder { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DaysFromStart { get; set; }
    public string? StepType { get; set; }
    public bool IsRequired { get; set; }
}
