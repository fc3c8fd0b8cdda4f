/*
 * Defines custom fields that can be attached to an entity type, for editing and for display. The
 * display shape adds SubscriptionPlanId, which the edit shape does not carry.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CustomFieldDefinitionCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public CustomFieldEntityType EntityType { get; set; }
    public string FieldLabel { get; set; } = string.Empty;
    public CustomFieldType FieldType { get; set; }
    /// <summary>
    /// Options is a nullable array, and nothing here ties it to the field type.
    /// </summary>
    public string[]? Options { get; set; }
    public bool IsRequired { get; set; }
    /// <summary>
    /// DisplayOrder defaults to 0 and has no range enforced here.
    /// </summary>
    public int DisplayOrder { get; set; }
    public string Section { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}

public class CustomFieldDefinitionDto
{
    public Guid Id { get; set; }
    public CustomFieldEntityType EntityType { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string FieldLabel { get; set; } = string.Empty;
    public CustomFieldType FieldType { get; set; }
    public string[]? Options { get; set; }
    public bool IsRequired { get; set; }
    public int DisplayOrder { get; set; }
    public string Section { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public Guid? SubscriptionPlanId { get; set; }
}
