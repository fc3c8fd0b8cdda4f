/*
 * Holds configurable surveys: the survey with its ordered questions and response count, the
 * question shape, and the submission of answers. It also covers the stored response echoed back
 * with the patient's name, and statistics that average NPS and ratings overall and per question.
 * Question types travel as enum member names in strings, and multiple-choice options as raw JSON
 * in OptionsJson.
 */
namespace ValmeRex.Services.DTOs;

public class SurveyDto
{
    public Guid Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// When set, the submission may still carry a PatientId.
    /// </summary>
    public bool IsAnonymous { get; set; }
    public List<SurveyQuestionDto> Questions { get; set; } = new();
    public int ResponseCount { get; set; }
}

public class SurveyQuestionDto
{
    public Guid Id { get; set; }
    public Guid SurveyId { get; set; }
    public string QuestionText { get; set; } = string.Empty;
    /// <summary>SurveyQuestionType member name; anything else becomes Text.</summary>
    public string Type { get; set; } = string.Empty;
    /// <summary>
    /// Sets the question's position within its survey.
    /// </summary>
    public int DisplayOrder { get; set; }
    public bool IsRequired { get; set; }
    public string? OptionsJson { get; set; }
}

public class SurveySubmitDto
{
    public Guid SurveyId { get; set; }
    /// <summary>
    /// Nullable, so a submission need not name a patient or an examination.
    /// </summary>
    public Guid? PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public int? NpsScore { get; set; }
    public List<SurveyAnswerDto> Answers { get; set; } = new();
}

public class SurveyAnswerDto
{
    public Guid SurveyQuestionId { get; set; }
    /// <summary>
    /// A text answer and a numeric rating sit side by side, so one answer row can carry either or
    /// both.
    /// </summary>
    public string? AnswerValue { get; set; }
    public int? RatingValue { get; set; }
}

public class SurveyResponseDto
{
    public Guid Id { get; set; }
    public Guid SurveyId { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime SubmittedAt { get; set; }
    public int? NpsScore { get; set; }
    /// <summary>
    /// Answers start as an empty list on both the submission and the stored response.
    /// </summary>
    public List<SurveyAnswerDto> Answers { get; set; } = new();
}

public class SurveyStatisticsDto
{
    public int TotalResponses { get; set; }
    public double AverageNps { get; set; }
    public double AverageRating { get; set; }
    /// <summary>Average rating per question text.</summary>
    public Dictionary<string, double> QuestionAverages { get; set; } = new();
}
