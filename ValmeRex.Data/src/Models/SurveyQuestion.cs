/*
 * A question of a survey with its text, type and required flag, placed among the survey's
 * questions by DisplayOrder.
 */
namespace ValmeRex.Data.Models;

public class SurveyQuestion : BaseEntity
{
    public Guid SurveyId { get; set; }
    public virtual Survey Survey { get; set; } = null!;
    public string QuestionText { get; set; } = string.Empty;
    public SurveyQuestionType Type { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsRequired { get; set; }
    /// <summary>JSON list of the choices for choice questions.</summary>
    public string? OptionsJson { get; set; }
}
