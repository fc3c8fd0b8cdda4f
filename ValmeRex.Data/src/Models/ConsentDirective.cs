/*
 * Records a patient's consent directive, giving its type, status, scope, data category, purpose
 * and policy link over a provision period. The actors it names are kept in Actors.
 */
namespace ValmeRex.Data.Models;

public class ConsentDirective : BaseEntity
{
    public ConsentDirectiveStatus Status { get; set; }
    public string? Scope { get; set; }
    public string? PolicyUri { get; set; }
    /// <summary>
    /// ProvisionEnd is nullable, so a directive can have a start with no end.
    /// </summary>
    public DateTime? ProvisionEnd { get; set; }
    /// <summary>
    /// IsPermit starts false.
    /// </summary>
    public bool IsPermit { get; set; }
    public string? DataCategory { get; set; }
    public string? Purpose { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public Patient Patient { get; set; } = null!;
    public ConsentDirectiveType ConsentType { get; set; }
    public DateTime ProvisionStart { get; set; }
    /// <summary>
    /// Actors starts as an empty list, so it is not null on a new directive.
    /// </summary>
    public ICollection<ConsentDirectiveActor> Actors { get; set; } = new List<ConsentDirectiveActor>();
}
