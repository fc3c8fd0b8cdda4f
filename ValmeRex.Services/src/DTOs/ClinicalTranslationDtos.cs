/*
 * Defines translations of one field of another record into a language. Each is keyed by entity
 * type, entity identifier, field name and language code, and the edit and display shapes carry the
 * same fields.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicalTranslationCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string? FieldName { get; set; }
    public string? LanguageCode { get; set; }
    public string TranslatedValue { get; set; } = string.Empty;
}

public class ClinicalTranslationDto
{
    public Guid Id { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string? FieldName { get; set; }
    public string? LanguageCode { get; set; }
    public string TranslatedValue { get; set; } = string.Empty;
}
