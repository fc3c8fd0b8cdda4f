/*
 * A session belongs to a patient and optionally to a treatment series. SessionNumber and
 * DurationMinutes are plain integers, and each SOAP section is a separate nullable string.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// One therapy visit with its SOAP notes, pain levels and the goals set in it.
/// </summary>
public class TherapySession : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;
    public Guid? TreatmentSeriesId { get; set; }
    public virtual TreatmentSeries? TreatmentSeries { get; set; }

    public DateTime SessionDate { get; set; }
    public int SessionNumber { get; set; }
    public int DurationMinutes { get; set; }
    public string? TherapyType { get; set; }
    public string? Subjective { get; set; }
    public string? Objective { get; set; }
    public string? Assessment { get; set; }
    public string? Plan { get; set; }
    /// <summary>
    /// Pain is kept as two optional integers, one at the start and one at the end, so the change is
    /// end minus start. For example, 7 then 4 is a drop of 3.
    /// </summary>
    public int? PainLevelStart { get; set; }
    public int? PainLevelEnd { get; set; }
    public int? FunctionalScore { get; set; }
    public string? GoalsProgress { get; set; }
    public TherapySessionStatus Status { get; set; }

    /// <summary>
    /// Goals starts as an empty list on a new instance.
    /// </summary>
    public virtual ICollection<TherapyGoal> Goals { get; set; } = new List<TherapyGoal>();
}
