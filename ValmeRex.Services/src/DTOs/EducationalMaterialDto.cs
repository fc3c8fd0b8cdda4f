/*
 * Describes a content item with a category, specialty, body text, content type, optional external
 * link, tags in one string, language, view count and display order; IsPublished starts false and
 * ViewCount starts at zero.
 */
namespace ValmeRex.Services.DTOs;

public class EducationalMaterialDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? Specialty { get; set; }
    public string Content { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string ContentType { get; set; } = string.Empty;
    public string? ExternalUrl { get; set; }
    public string? Tags { get; set; }
    public string Language { get; set; } = string.Empty;
    public bool IsPublished { get; set; }
    public int ViewCount { get; set; }
    public int DisplayOrder { get; set; }
}
