/*
 * Carries dictation sessions between callers and the service layer in four shapes. The read shape
 * has the patient's name, the transcripts, timing and status. The create shape sets the patient,
 * an optional examination, the target field and the language. The update shape carries
 * transcripts, status and duration. The combined create-or-update shape has a nullable Id. Status
 * is the DictationStatus enum from the data models.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class DictationSessionDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid? ExaminationId { get; set; }
    public DictationStatus Status { get; set; }
    public string? TargetField { get; set; }
    public string? RawTranscript { get; set; }
    public string? EditedTranscript { get; set; }
    public DateTime StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public int DurationSeconds { get; set; }
    public string? Language { get; set; }
    /// <summary>
    /// Computed from Status with ToString on every read, so it holds the enum member's name and has
    /// no setter; it changes only when Status does.
    /// </summary>
    public string StatusName => Status.ToString();
}

public class DictationSessionCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? TargetField { get; set; }
    public string? Language { get; set; }
}

public class DictationSessionUpdateDto
{
    public Guid Id { get; set; }
    public string? RawTranscript { get; set; }
    public string? EditedTranscript { get; set; }
    public DictationStatus Status { get; set; }
    public int DurationSeconds { get; set; }
}

public class DictationSessionCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public string? TargetField { get; set; }
    public string? RawTranscript { get; set; }
    public string? EditedTranscript { get; set; }
    public string? Language { get; set; }
}
