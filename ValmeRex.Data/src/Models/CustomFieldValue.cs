/*
 * One entity's entry for a custom field, kept as nullable text whatever the field type.
 */
namespace ValmeRex.Data.Models;

public class CustomFieldValue : BaseEntity
{
    public Guid DefinitionId { get; set; }
    public CustomFieldDefinition Definition { get; set; } = null!;
    public Guid EntityId { get; set; }
    public string? Value { get; set; }
}
