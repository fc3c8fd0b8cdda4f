/*
 * One shape for certificate templates, holding the body template text, language, and default and
 * active flags.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CertificateTemplateDto
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string? BodyTemplate { get; set; }
    public string? Language { get; set; }
    public bool IsDefault { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
}
