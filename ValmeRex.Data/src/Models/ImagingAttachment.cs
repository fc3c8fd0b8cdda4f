namespace ValmeRex.Data.Models;

/// <summary>
/// A file attached to an ImagingStudy.
/// </summary>
public class ImagingAttachment : BaseEntity
{
    public Guid ImagingStudyId { get; set; }

    public virtual ImagingStudy ImagingStudy { get; set; } = null!;
}
