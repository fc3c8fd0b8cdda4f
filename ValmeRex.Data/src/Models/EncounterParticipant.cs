namespace ValmeRex.Data.Models;

/// <summary>
/// A staff member taking part in an Encounter, with the role and the time they took part.
/// </summary>
public class EncounterParticipant : BaseEntity
{
    public Guid EncounterId { get; set; }
    public Guid EmployeeId { get; set; }
    public string? Role { get; set; }
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }

    public virtual Encounter Encounter { get; set; } = null!;
    public virtual Employee? Employee { get; set; }
}
