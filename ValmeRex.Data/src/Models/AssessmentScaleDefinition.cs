/*
 * Defines a named scale whose questions and scoring rules are kept as JSON strings, with a maximum
 * score and an active flag.
 */
namespace ValmeRex.Data.Models;

public class AssessmentScaleDefinition : NamedEntity
{
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? QuestionsJson { get; set; }
    public string? ScoringJson { get; set; }
    public int MaxScore { get; set; }
    public bool IsActive { get; set; }
}
