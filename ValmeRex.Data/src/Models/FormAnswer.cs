/*
 * Stores one answer for one FormField within a FormSubmission, as nullable text.
 */
namespace ValmeRex.Data.Models;

public class FormAnswer : BaseEntity
{
    public Guid SubmissionId { get; set; }
    public Guid FieldId { get; set; }
    public string? Value { get; set; }

    public virtual FormSubmission? Submission { get; set; }
    public virtual FormField? Field { get; set; }
}
