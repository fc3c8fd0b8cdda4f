/*
 * One consent form template with body text, language, signature and witness requirements, and
 * flags.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ConsentTemplateDto
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string BodyTemplate { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public bool RequiresSignature { get; set; }
    public bool RequiresWitness { get; set; }
    /// <summary>
    /// Nullable, so a template can have no validity period in days.
    /// </summary>
    public int? ValidForDays { get; set; }
    public bool IsDefault { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
}
