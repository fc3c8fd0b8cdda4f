/*
 * Describes educational material with an optional link, inline text, category, language and
 * diagnosis codes held in one string. The create-or-update shape matches the read shape field for
 * field and adds only a nullable Id.
 */
namespace ValmeRex.Services.DTOs;

public class EducationMaterialDto
{
    public Guid Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? MaterialType { get; set; }
    public string? ContentUrl { get; set; }
    public string? ContentText { get; set; }
    public string? Category { get; set; }
    public string? Language { get; set; }
    public string? DiagnosisCodes { get; set; }
    /// <summary>
    /// Defaults to false on both shapes, so a new instance stays inactive until it is set.
    /// </summary>
    public bool IsActive { get; set; }
}

public class EducationMaterialCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? MaterialType { get; set; }
    public string? ContentUrl { get; set; }
    public string? ContentText { get; set; }
    public string? Category { get; set; }
    public string? Language { get; set; }
    public string? DiagnosisCodes { get; set; }
    public bool IsActive { get; set; }
}
