/*
 * Holds one translated value for an entity field, keyed by entity type, id, field name and
 * language code.
 */
namespace ValmeRex.Data.Models;

public class ClinicalTranslation : BaseEntity
{
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string? FieldName { get; set; }
    public string? LanguageCode { get; set; }
    public string TranslatedValue { get; set; } = string.Empty;
}
