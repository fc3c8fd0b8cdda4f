/*
 * Defines a questionnaire for one visit type, with its questions kept as a single JSON string; new
 * instances start active.
 */
namespace ValmeRex.Services.DTOs;

public class PreVisitQuestionnaireDto
{
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = string.Empty;
    public string QuestionsJson { get; set; } = string.Empty;
    public string VisitType { get; set; } = string.Empty;
}
