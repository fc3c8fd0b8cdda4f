/*
 * Stores and retrieves translated field values, each identified by a four-part key of entity type,
 * entity id, field name and language code. Lookups and the upsert match on the full key, while
 * listing can narrow results by entity type and language. Every result is copied into a
 * ContentTranslationDto by MapToDto. Any exception is caught and returned as a failed
 * OperationResult that holds its message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Manages per-language translations of entity field values.
/// </summary>
public class ContentTranslationService : IContentTranslationService
{
    private readonly IRepository<ContentTranslation> _repo;

    public ContentTranslationService(IRepository<ContentTranslation> repo)
    {
        _repo = repo;
    }

    public async Task<OperationResult<IEnumerable<ContentTranslationDto>>> GetTranslationsAsync(
        string? entityType = null, string? languageCode = null, CancellationToken ct = default)
    {
        try
        {
            // The query is typed as IQueryable so that the optional filters below can be
            // reassigned onto it.
            var queryable = _repo.Query().AsQueryable();
            // A null or empty filter argument is skipped, so a call with neither argument returns
            // every translation.
            if (!string.IsNullOrEmpty(entityType)) queryable = queryable.Where(e => e.EntityType == entityType);
            if (!string.IsNullOrEmpty(languageCode)) queryable = queryable.Where(e => e.LanguageCode == languageCode);

            // Rows are sorted only by entity type and then field name, so rows that share both,
            // such as different languages or entity ids, get no ordering between them.
            var fetched = await queryable
                .OrderBy(e => e.EntityType).ThenBy(e => e.FieldName)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<ContentTranslationDto>>.Success(fetched.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ContentTranslationDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ContentTranslationDto>> GetTranslationAsync(
        string entityType, Guid entityId, string fieldName, string languageCode, CancellationToken ct = default)
    {
        try
        {
            // All four key parts must match exactly, and no fallback to another language is tried.
            var binding = await _repo.Query().FirstOrDefaultAsync(
                t => t.EntityType == entityType && t.EntityId == entityId && t.FieldName == fieldName && t.LanguageCode == languageCode, ct);

            if (binding == null)
            {
                var notFound = new OperationResult<ContentTranslationDto>();
                notFound.AddNotFoundError("ContentTranslation");
                return notFound;
            }

            return OperationResult<ContentTranslationDto>.Success(MapToDto(binding));
        }
        catch (Exception ex)
        {
            return OperationResult<ContentTranslationDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ContentTranslationDto>> UpsertTranslationAsync(ContentTranslationDto dto, CancellationToken ct = default)
    {
        try
        {
            // The same four-part key decides whether an existing row is updated or a new one is
            // inserted.
            var existing = await _repo.Query().FirstOrDefaultAsync(t =>
                t.EntityType == dto.EntityType && t.EntityId == dto.EntityId &&
                t.FieldName == dto.FieldName && t.LanguageCode == dto.LanguageCode, ct);

            if (existing != null)
            {
                // On update only the translated value and the verification flag change.
                // OriginalValue keeps what was stored at insert time, even if the DTO carries a
                // new one.
                existing.TranslatedValue = dto.TranslatedValue;
                existing.IsVerified = dto.IsVerified;
                existing.ModifiedAt = DateTime.UtcNow;
                await _repo.UpdateAsync(existing, ct);
                return OperationResult<ContentTranslationDto>.Success(MapToDto(existing));
            }

            // dto.Id is not used here, so the new row does not take its Id from the caller.
            var entity = new ContentTranslation
            {
                EntityType = dto.EntityType,
                EntityId = dto.EntityId,
                FieldName = dto.FieldName,
                LanguageCode = dto.LanguageCode,
                OriginalValue = dto.OriginalValue,
                TranslatedValue = dto.TranslatedValue,
                IsVerified = dto.IsVerified
            };

            var added = await _repo.AddAsync(entity, ct);
            return OperationResult<ContentTranslationDto>.Success(MapToDto(added));
        }
        catch (Exception ex)
        {
            return OperationResult<ContentTranslationDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteTranslationAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Deletion is by primary key, and success means only that the repository call
            // completed without throwing.
            await _repo.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The mapper copies the key, both values and the verification flag, and ModifiedAt is not
    /// included.
    /// </summary>
    private static ContentTranslationDto MapToDto(ContentTranslation e) => new()
    {
        Id = e.Id,
        EntityType = e.EntityType,
        EntityId = e.EntityId,
        FieldName = e.FieldName,
        LanguageCode = e.LanguageCode,
        OriginalValue = e.OriginalValue,
        TranslatedValue = e.TranslatedValue,
        IsVerified = e.IsVerified
    };
}
