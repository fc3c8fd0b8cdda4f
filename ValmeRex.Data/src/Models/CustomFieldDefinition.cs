/*
 * Defines an extra field for one kind of entity, with its type, label, display order and section,
 * and optional choices kept as JSON; the data entered for it lives in the CustomFieldValue rows
 * listed in Values.
 */
namespace ValmeRex.Data.Models;

public class CustomFieldDefinition : BaseEntity
{
    public CustomFieldEntityType EntityType { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string FieldLabel { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a field need not belong to a subscription plan.
    /// </summary>
    public Guid? SubscriptionPlanId { get; set; }
    public SubscriptionPlan? SubscriptionPlan { get; set; }
    public CustomFieldType FieldType { get; set; }
    public string? OptionsJson { get; set; }
    public bool IsRequired { get; set; }
    public int DisplayOrder { get; set; }
    public string? Section { get; set; }
    public bool IsActive { get; set; } = true;

    public ICollection<CustomFieldValue> Values { get; set; } = new List<CustomFieldValue>();
}
