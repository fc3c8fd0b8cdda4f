/*
 * Describes a reusable intake form whose field layout is kept as JSON text in FieldsJson, and
 * marks whether it is active and whether it is the default.
 */
namespace ValmeRex.Data.Models;

public class IntakeFormTemplate : NamedEntity
{
    public string? Description { get; set; }
    public string? FieldsJson { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
}
