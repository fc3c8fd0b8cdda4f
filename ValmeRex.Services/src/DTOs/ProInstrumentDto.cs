/*
 * Describes a questionnaire instrument by Code, Name and Category. Its questions are stored as one
 * JSON string, with optional scoring instructions.
 */
namespace ValmeRex.Services.DTOs;

public class ProInstrumentDto
{
    public string Category { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public string Name { get; set; } = string.Empty;
    public string QuestionsJson { get; set; } = string.Empty;
    public string? ScoringInstructions { get; set; }
}
