/*
 * One custom field's value joined with its definition's name, label, type, options, required flag
 * and section. The value is always held as a string whatever the field type.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CustomFieldValueDto
{
    public Guid DefinitionId { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string FieldLabel { get; set; } = string.Empty;
    public CustomFieldType FieldType { get; set; }
    public string Value { get; set; } = string.Empty;
    public string[]? Options { get; set; }
    public bool IsRequired { get; set; }
    public string Section { get; set; } = string.Empty;
}
