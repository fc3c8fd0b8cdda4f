/*
 * Describes a piece of patient education content with a title, category, type, language, optional
 * URL, optional inline text and linked diagnosis codes.
 */
namespace ValmeRex.Data.Models;

public class EducationMaterial : BaseEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? MaterialType { get; set; }
    public string? ContentUrl { get; set; }
    public string? ContentText { get; set; }
    public string? Language { get; set; }
    /// <summary>
    /// Diagnosis codes the material applies to, comma separated.
    /// </summary>
    public string? DiagnosisCodes { get; set; }
    /// <summary>
    /// IsActive starts true.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
