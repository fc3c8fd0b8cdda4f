/*
 * Records one filled-in CustomForm with an optional patient, examination and submitting user, and
 * holds its Answers.
 */
namespace ValmeRex.Data.Models;

public class FormSubmission : BaseEntity
{
    public Guid FormId { get; set; }
    public Guid? PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? SubmittedByUserId { get; set; }
    public DateTime SubmittedAt { get; set; }
    public string? Notes { get; set; }

    public virtual CustomForm? Form { get; set; }
    public virtual Patient? Patient { get; set; }
    /// <summary>
    /// Answers starts as an empty list.
    /// </summary>
    public virtual ICollection<FormAnswer> Answers { get; set; } = new List<FormAnswer>();
}
