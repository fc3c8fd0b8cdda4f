/*
 * One patient's submitted answers to a questionnaire, kept as a JSON string. Patient and
 * questionnaire names sit next to their ids for display, and BookingId is optional.
 */
namespace ValmeRex.Services.DTOs;

public class PreVisitResponseDto
{
    public string AnswersJson { get; set; } = string.Empty;
    public Guid? BookingId { get; set; }
    public Guid Id { get; set; }
    public bool IsReviewedByProvider { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid QuestionnaireId { get; set; }
    public string QuestionnaireName { get; set; } = string.Empty;
    public DateTime SubmittedAt { get; set; }
}
