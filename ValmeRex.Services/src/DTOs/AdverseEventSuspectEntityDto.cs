/*
 * Names one suspected entity linked to an adverse event through AdverseEventId. EntityType and
 * EntityName default to empty strings, while the reference id, causality and notes may be null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AdverseEventSuspectEntityDto
{
    public Guid Id { get; set; }
    public Guid AdverseEventId { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public string EntityName { get; set; } = string.Empty;
    public string? Causality { get; set; }
    public Guid? EntityReferenceId { get; set; }
    public string? Notes { get; set; }
}
