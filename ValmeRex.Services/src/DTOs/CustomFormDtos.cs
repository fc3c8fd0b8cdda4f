/*
 * Defines custom forms as created and as returned, and the returned shape adds its field list,
 * active flag and version. On both shapes, Category has no storage of its own and mirrors
 * Specialty.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CustomFormCreateDto
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Specialty { get; set; }
    public bool IsPublished { get; set; }
    public string FormType { get; set; } = string.Empty;
    /// <summary>The page's Category is the form's free-text grouping, kept as its Specialty.</summary>
    public string? Category { get => Specialty; set => Specialty = value; }
}

public class CustomFormDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string FormType { get; set; } = string.Empty;
    public string? Specialty { get; set; }
    public bool IsPublished { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<FormFieldDto> Fields { get; set; } = new();
    /// <summary>
    /// Read-only here, so Category can only be changed through Specialty.
    /// </summary>
    public string? Category => Specialty;
    public int Version { get; set; }
}
