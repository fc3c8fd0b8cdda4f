/*
 * Stores translated text for a named field of a record, keyed by an entity type string, the
 * record's Guid, the field name and a language code, through the shared ServerDbContext.
 * Translations are listed per record, created or updated by Id, and soft-deleted. Failures come
 * back as a failed OperationResult carrying the exception message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Clinical translation service.
/// </summary>
public class ClinicalTranslationService : ValmeRexalTranslationService
{
    private readonly ServerDbContext _context;

    public ClinicalTranslationService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<ClinicalTranslationDto>>> GetTranslationsAsync(
        string entityType, Guid entityId, CancellationToken ct = default)
    {
        try
        {
            // Returns every field and language stored for the record, unsorted; a record with no
            // translations gives an empty list, not an error.
            var items = await _context.Set<ClinicalTranslation>()
                .Where(t => t.EntityType == entityType && t.EntityId == entityId && !t.IsDeleted)
                .Select(t => new ClinicalTranslationDto
                {
                    Id = t.Id, EntityType = t.EntityType, EntityId = t.EntityId,
                    FieldName = t.FieldName, LanguageCode = t.LanguageCode, TranslatedValue = t.TranslatedValue
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ClinicalTranslationDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClinicalTranslationDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClinicalTranslationDto>> CreateOrUpdateAsync(
        ClinicalTranslationCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ClinicalTranslation entity;
            // With an Id, the existing row is updated, and an unmatched Id becomes a Failure with
            // the message Not found. Without an Id, a new row is always added. All five fields are
            // overwritten in both cases, including EntityType and EntityId, so an update can move
            // a translation to another record.
            if (dto.Id.HasValue)
            {
                entity = await _context.Set<ClinicalTranslation>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new ClinicalTranslation();
                _context.Set<ClinicalTranslation>().Add(entity);
            }
            entity.EntityType = dto.EntityType;
            entity.EntityId = dto.EntityId;
            entity.FieldName = dto.FieldName;
            entity.LanguageCode = dto.LanguageCode;
            entity.TranslatedValue = dto.TranslatedValue;
            await _context.SaveChangesAsync(ct);
            // Built after saving, so any Id generated during the save is included.
            return OperationResult<ClinicalTranslationDto>.Success(new ClinicalTranslationDto
            {
                Id = entity.Id, EntityType = entity.EntityType, EntityId = entity.EntityId,
                FieldName = entity.FieldName, LanguageCode = entity.LanguageCode,
                TranslatedValue = entity.TranslatedValue
            });
        }
        catch (Exception ex) { return OperationResult<ClinicalTranslationDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _context.Set<ClinicalTranslation>().FindAsync(new object[] { id }, ct);
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("Translation"); return r; }
            // Soft delete: the row is kept, but GetTranslationsAsync no longer returns it.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }
}
