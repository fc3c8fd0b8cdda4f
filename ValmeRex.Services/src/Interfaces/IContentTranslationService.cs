/*
 * Contract for content translations keyed by entity type, entity id, field name and language code,
 * exposed remotely at FrontDesk access.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Per-entity, per-language content translations (resource catalog, portal).
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IContentTranslationService
{
    Task<OperationResult<IEnumerable<ContentTranslationDto>>> GetTranslationsAsync(
        string? entityType = null, string? languageCode = null, CancellationToken ct = default);
    /// <summary>
    /// The return type is a nullable OperationResult, so callers must handle a null result as well
    /// as a failed one.
    /// </summary>
    Task<OperationResult<ContentTranslationDto>?> GetTranslationAsync(
        string entityType, Guid entityId, string fieldName, string languageCode, CancellationToken ct = default);
    Task<OperationResult<ContentTranslationDto>> UpsertTranslationAsync(
        ContentTranslationDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteTranslationAsync(Guid id, CancellationToken ct = default);
}
