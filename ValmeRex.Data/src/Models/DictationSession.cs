namespace ValmeRex.Data.Models;

/// <summary>
/// Tracks one dictation session for a patient: its language, target field, raw and edited
/// transcripts, duration and start and completion times.
/// </summary>
public class DictationSession : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? Language { get; set; }
    public string? TargetField { get; set; }
    /// <summary>
    /// RawTranscript and EditedTranscript are separate fields, so the raw text is kept beside the
    /// edited version.
    /// </summary>
    public string? RawTranscript { get; set; }
    public string? EditedTranscript { get; set; }
    public int DurationSeconds { get; set; }
    public DictationStatus Status { get; set; }
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// CompletedAt is nullable, so a session can exist with no completion time.
    /// </summary>
    public DateTime? CompletedAt { get; set; }

    public virtual Patient Patient { get; set; } = null!;
}
