/*
 * Describes published education content with a title, summary, body, category, content type,
 * specialty, tags, links, display order and view count.
 */
namespace ValmeRex.Data.Models;

public class EducationalMaterial : NamedEntity
{
    public string Title { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string Content { get; set; } = string.Empty;
    public EducationCategory Category { get; set; }
    public EducationContentType ContentType { get; set; }
    /// <summary>
    /// Language starts as "en".
    /// </summary>
    public string Language { get; set; } = "en";
    public string? Specialty { get; set; }
    public string? Tags { get; set; }
    public string? ExternalUrl { get; set; }
    public string? ThumbnailUrl { get; set; }
    /// <summary>
    /// DisplayOrder starts at 0, so items left unset share a position.
    /// </summary>
    public int DisplayOrder { get; set; }
    public bool IsPublished { get; set; }
    /// <summary>
    /// ViewCount starts at 0.
    /// </summary>
    public int ViewCount { get; set; }
}
