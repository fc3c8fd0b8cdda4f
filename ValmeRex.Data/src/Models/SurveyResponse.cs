/*
 * One submission of a survey, optionally tied to a patient and an examination, with an optional
 * NPS score and its answers.
 */
namespace ValmeRex.Data.Models;

public class SurveyResponse : BaseEntity
{
    public Guid SurveyId { get; set; }
    public virtual Survey Survey { get; set; } = null!;
    public Guid? PatientId { get; set; }
    public virtual Patient? Patient { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime SubmittedAt { get; set; }
    public int? NpsScore { get; set; }

    public virtual ICollection<SurveyAnswer> Answers { get; set; } = new List<SurveyAnswer>();
}
