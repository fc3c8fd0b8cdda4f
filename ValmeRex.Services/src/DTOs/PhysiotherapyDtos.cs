/*
 * Physiotherapy sessions with note sections and pain scores, therapy goals, and
 * questionnaire-style assessment scales with their recorded results. The using directive supplies
 * the session and goal status enums. Scale questions, scoring bands and answers travel as JSON
 * strings. Scores and labels are plain fields, and nothing here derives them from that JSON.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class TherapySessionDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid? TreatmentSeriesId { get; set; }
    public string? TreatmentSeriesName { get; set; }
    public DateTime SessionDate { get; set; }
    public int DurationMinutes { get; set; }
    public string? TherapyType { get; set; }
    /// <summary>
    /// Subjective, Objective, Assessment and Plan are the four free-text sections of a SOAP note.
    /// </summary>
    public string? Subjective { get; set; }
    public string? Objective { get; set; }
    public string? Assessment { get; set; }
    public string? Plan { get; set; }
    /// <summary>
    /// Present only on the read side; the create shape has no SessionNumber.
    /// </summary>
    public int SessionNumber { get; set; }
    /// <summary>
    /// Nullable ints with no range enforced here. Start and end can be compared to show change
    /// within a session.
    /// </summary>
    public int? PainLevelStart { get; set; }
    public int? PainLevelEnd { get; set; }
    public int? FunctionalScore { get; set; }
    public string? GoalsProgress { get; set; }
    public TherapySessionStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public List<TherapyGoalDto> Goals { get; set; } = new();
}

public class TherapySessionCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid? TreatmentSeriesId { get; set; }
    /// <summary>
    /// SessionDate is nullable on create. DurationMinutes defaults to 60, while TherapySessionDto's
    /// defaults to 0.
    /// </summary>
    public DateTime? SessionDate { get; set; }
    public int DurationMinutes { get; set; } = 60;
    public string? TherapyType { get; set; }
    public string? Subjective { get; set; }
    public string? Objective { get; set; }
    public string? Assessment { get; set; }
    public string? Plan { get; set; }
    public int? PainLevelStart { get; set; }
    public int? PainLevelEnd { get; set; }
    public int? FunctionalScore { get; set; }
    public string? GoalsProgress { get; set; }
    public TherapySessionStatus Status { get; set; }
}

public class TherapyGoalDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? TargetMetric { get; set; }
    public string? CurrentProgress { get; set; }
    public TherapyGoalStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public DateTime? TargetDate { get; set; }
}

public class TherapyGoalCreateDto
{
    public Guid PatientId { get; set; }
    /// <summary>
    /// Optional session link, which TherapyGoalDto does not carry back.
    /// </summary>
    public Guid? TherapySessionId { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? TargetMetric { get; set; }
    public DateTime? TargetDate { get; set; }
}

public class AssessmentScaleDefinitionDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    /// <summary>JSON array of questions: [{ "id": "q1", "text": "Question?", "options": [0,1,2,3] }]</summary>
    public string QuestionsJson { get; set; } = "[]";
    /// <summary>JSON scoring rules: [{ "min": 0, "max": 10, "label": "Mild" }]</summary>
    public string? ScoringJson { get; set; }
    /// <summary>
    /// Stored independently of QuestionsJson; nothing in this class derives it from the options.
    /// </summary>
    public int MaxScore { get; set; }
    public bool IsActive { get; set; }
}

public class AssessmentResultDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid ScaleDefinitionId { get; set; }
    public string ScaleName { get; set; } = string.Empty;
    public string? ScaleCategory { get; set; }
    public DateTime AssessmentDate { get; set; }
    public int TotalScore { get; set; }
    /// <summary>
    /// Copied onto the result so the score can be shown without loading the scale.
    /// </summary>
    public int MaxScore { get; set; }
    /// <summary>JSON answers: { "q1": score, "q2": score }</summary>
    public string AnswersJson { get; set; } = "{}";
    public string? SeverityLabel { get; set; }
    public string? ClinicalNotes { get; set; }
}

public class AssessmentResultCreateDto
{
    public Guid PatientId { get; set; }
    public Guid ScaleDefinitionId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// The default "{}" is a valid empty JSON object, matching the read-side default.
    /// </summary>
    public string AnswersJson { get; set; } = "{}";
    /// <summary>
    /// TotalScore and SeverityLabel are supplied by the caller alongside AnswersJson, and nothing
    /// here checks that they agree with the answers.
    /// </summary>
    public int TotalScore { get; set; }
    public string? SeverityLabel { get; set; }
    public string? ClinicalNotes { get; set; }
}
