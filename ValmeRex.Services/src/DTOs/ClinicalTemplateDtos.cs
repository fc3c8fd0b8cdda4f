/*
 * Defines clinical templates for editing and for display, with the content held as a raw JSON
 * string. The display shape adds IsSystemTemplate, which the edit shape cannot set.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicalTemplateCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? TemplateType { get; set; }
    public string? Description { get; set; }
    public string? ContentJson { get; set; }
    /// <summary>
    /// Starts true, so a new template is active unless the request says otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

public class ClinicalTemplateDto
{
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? TemplateType { get; set; }
    public Guid Id { get; set; }
    public string? Description { get; set; }
    public bool IsSystemTemplate { get; set; }
    public bool IsActive { get; set; }
    public string? ContentJson { get; set; }
}
