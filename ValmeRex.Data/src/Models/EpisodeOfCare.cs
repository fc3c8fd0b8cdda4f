/*
 * Groups a patient's Encounters under one episode with a status, type, diagnosis, managing
 * practitioner and a period whose end is optional.
 */
namespace ValmeRex.Data.Models;

public class EpisodeOfCare : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ManagingPractitionerId { get; set; }
    public EpisodeOfCareStatus Status { get; set; }
    public string? Type { get; set; }
    public string? Diagnosis { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual Employee? ManagingPractitioner { get; set; }
    /// <summary>
    /// Encounters starts empty, and each Encounter points back here through EpisodeOfCareId.
    /// </summary>
    public virtual ICollection<Encounter> Encounters { get; set; } = new List<Encounter>();
}
