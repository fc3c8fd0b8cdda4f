/*
 * One message template with its type, category, language, subject and body text, plus active and
 * default flags.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CommunicationTemplateDto
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? Subject { get; set; }
    public string Body { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool IsDefault { get; set; }
    public string Language { get; set; } = string.Empty;
    public Guid Id { get; set; }
}
