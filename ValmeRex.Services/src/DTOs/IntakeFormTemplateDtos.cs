/*
 * Read and create/update shapes for an intake form template whose field layout travels as an
 * opaque JSON string in FieldsJson; the input shape's Id is nullable.
 */
namespace ValmeRex.Services.DTOs;

public class IntakeFormTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? FieldsJson { get; set; }
    public bool IsActive { get; set; }
    public bool IsDefault { get; set; }
}

public class IntakeFormTemplateCreateUpdateDto
{
    public Guid? Id { get; set; }
    public bool IsActive { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? FieldsJson { get; set; }
    public bool IsDefault { get; set; }
}
