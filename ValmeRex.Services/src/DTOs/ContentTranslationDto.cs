/*
 * One entity field's translation: entity type, id and field name locate it, and original and
 * translated text, language and a verified flag describe it.
 */
namespace ValmeRex.Services.DTOs;

public class ContentTranslationDto
{
    public Guid Id { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string OriginalValue { get; set; } = string.Empty;
    public string TranslatedValue { get; set; } = string.Empty;
    public string? LanguageCode { get; set; }
    public bool IsVerified { get; set; }
    public DateTime TranslatedDate { get; set; }
}
