/*
 * Stores the translation of one field of one entity into one language. It is keyed by EntityType,
 * EntityId, FieldName and LanguageCode, and keeps the source text in OriginalValue.
 */
namespace ValmeRex.Data.Models;

public class ContentTranslation : BaseEntity
{
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string LanguageCode { get; set; } = string.Empty;
    public string OriginalValue { get; set; } = string.Empty;
    public string TranslatedValue { get; set; } = string.Empty;
    /// <summary>
    /// IsVerified starts false.
    /// </summary>
    public bool IsVerified { get; set; }
}
