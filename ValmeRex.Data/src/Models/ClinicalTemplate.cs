/*
 * A named template with a category, type, JSON content, and system and active flags.
 */
namespace ValmeRex.Data.Models;

public class ClinicalTemplate : NamedEntity
{
    public string? Category { get; set; }
    public string? TemplateType { get; set; }
    public string? Description { get; set; }
    public string? ContentJson { get; set; }
    public bool IsSystemTemplate { get; set; }
    public bool IsActive { get; set; }
}
