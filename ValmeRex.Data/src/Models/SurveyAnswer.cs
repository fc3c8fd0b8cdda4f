/*
 * One answer to one survey question within a response, holding a text value, a rating value, or
 * both.
 */
namespace ValmeRex.Data.Models;

public class SurveyAnswer : BaseEntity
{
    public Guid SurveyResponseId { get; set; }
    public virtual SurveyResponse SurveyResponse { get; set; } = null!;
    public Guid SurveyQuestionId { get; set; }
    public virtual SurveyQuestion SurveyQuestion { get; set; } = null!;
    public string? AnswerValue { get; set; }
    public int? RatingValue { get; set; }
}
