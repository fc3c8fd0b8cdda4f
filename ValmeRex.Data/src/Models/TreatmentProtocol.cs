/*
 * A named treatment plan for an optional condition, made of ordered steps. IsActive starts true.
 */
namespace ValmeRex.Data.Models;

public class TreatmentProtocol : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Condition { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual ICollection<TreatmentProtocolStep> Steps { get; set; } = new List<TreatmentProtocolStep>();
}
