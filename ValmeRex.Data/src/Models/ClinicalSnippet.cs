/*
 * A text snippet body keyed by a trigger string, optionally tied to a user.
 */
namespace ValmeRex.Data.Models;

public class ClinicalSnippet : BaseEntity
{
    public Guid? UserId { get; set; }
    public string Trigger { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
}
