/*
 * Request to store one custom field value for a definition on an entity.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CustomFieldValueSaveDto
{
    public Guid DefinitionId { get; set; }
    public Guid EntityId { get; set; }
    public string Value { get; set; } = string.Empty;
}
