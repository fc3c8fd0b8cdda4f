/*
 * Records one patient encounter: its class and type, reason, start and optional end time,
 * discharge disposition and charge. It may be tied to a booking, a primary practitioner and an
 * EpisodeOfCare, and it lists its Participants.
 */
namespace ValmeRex.Data.Models;

public class Encounter : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? PrimaryPractitionerId { get; set; }
    public Guid? EpisodeOfCareId { get; set; }
    public EncounterStatus Status { get; set; }
    public EncounterClass EncounterClass { get; set; }
    public string? EncounterType { get; set; }
    public string? ReasonForVisit { get; set; }
    public DateTime StartTime { get; set; }
    /// <summary>
    /// EndTime is nullable, so an encounter can have a start with no end.
    /// </summary>
    public DateTime? EndTime { get; set; }
    public string? DischargeDisposition { get; set; }
    /// <summary>
    /// TotalCharge is nullable, so no charge need be recorded.
    /// </summary>
    public decimal? TotalCharge { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee? PrimaryPractitioner { get; set; }
    public virtual EpisodeOfCare? EpisodeOfCare { get; set; }
    /// <summary>
    /// Participants starts as an empty list.
    /// </summary>
    public virtual ICollection<EncounterParticipant> Participants { get; set; } = new List<EncounterParticipant>();
}
