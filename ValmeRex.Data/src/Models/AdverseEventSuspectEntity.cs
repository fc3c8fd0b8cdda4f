/*
 * Names one suspected cause of an adverse event by type and name, with an optional causality and
 * reference id.
 */
namespace ValmeRex.Data.Models;

public class AdverseEventSuspectEntity : BaseEntity
{
    public Guid AdverseEventId { get; set; }
    public AdverseEvent AdverseEvent { get; set; } = null!;
    public string EntityType { get; set; } = string.Empty;
    public string EntityName { get; set; } = string.Empty;
    public string? Causality { get; set; }
    public Guid? EntityReferenceId { get; set; }
    public string? Notes { get; set; }
}
