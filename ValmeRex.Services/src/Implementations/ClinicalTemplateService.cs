/*
 * Reads and writes clinical templates through the injected ServerDbContext, and returns every
 * outcome as an OperationResult instead of letting exceptions escape. Reads skip soft-deleted rows
 * and map entities with MapTemplate. CreateOrUpdateAsync decides between insert and update from
 * the DTO's Id. DeleteAsync only sets IsDeleted, so the row stays in the table.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ClinicalTemplateService : ValmeRexalTemplateService
{
    private readonly ServerDbContext _ctx;
    public ClinicalTemplateService(ServerDbContext context) { _ctx = context; }

    /// <summary>
    /// Returns every non-deleted template ordered by Category, then Name. An empty table gives a
    /// successful empty list. Any exception, including cancellation through ct, becomes a Failure
    /// that carries its message.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ClinicalTemplateDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            var items = await _ctx.Set<ClinicalTemplate>()
                .Where(t => !t.IsDeleted)
                .OrderBy(t => t.Category).ThenBy(t => t.Name)
                .Select(t => MapTemplate(t))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ClinicalTemplateDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClinicalTemplateDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// The == match keeps only templates whose Category equals the argument, and sorts them by Name
    /// alone.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ClinicalTemplateDto>>> GetByCategoryAsync(string category, CancellationToken ct = default)
    {
        try
        {
            var items = await _ctx.Set<ClinicalTemplate>()
                .Where(t => t.Category == category && !t.IsDeleted)
                .OrderBy(t => t.Name)
                .Select(t => MapTemplate(t))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ClinicalTemplateDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClinicalTemplateDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClinicalTemplateDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var t = await _ctx.Set<ClinicalTemplate>().FirstOrDefaultAsync(t => t.Id == id && !t.IsDeleted, ct);
            // A missing or soft-deleted template gives a not-found error, not a Failure with an
            // exception message.
            if (t is null) { var r = new OperationResult<ClinicalTemplateDto>(); r.AddNotFoundError("ClinicalTemplate"); return r; }
            return OperationResult<ClinicalTemplateDto>.Success(MapTemplate(t));
        }
        catch (Exception ex) { return OperationResult<ClinicalTemplateDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClinicalTemplateDto>> CreateOrUpdateAsync(ClinicalTemplateCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ClinicalTemplate entity;
            // A null or empty Id means insert, and any other Id means update of that key.
            if (dto.Id.HasValue && dto.Id != Guid.Empty)
            {
                // FindAsync looks up by key without the IsDeleted filter, so a soft-deleted
                // template can still be updated here. When no row exists, the ?? gives an
                // untracked new entity, which the next line tests by its Id.
                entity = await _ctx.Set<ClinicalTemplate>().FindAsync(new object[] { dto.Id.Value }, ct) ?? new();
                if (entity.Id == Guid.Empty) { var r = new OperationResult<ClinicalTemplateDto>(); r.AddNotFoundError("ClinicalTemplate"); return r; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new(); _ctx.Set<ClinicalTemplate>().Add(entity); }
            // The new entity was added before these assignments, but SaveChangesAsync saves the
            // values it holds at save time. IsSystemTemplate is never copied from the DTO.
            entity.Name = dto.Name; entity.Category = dto.Category; entity.TemplateType = dto.TemplateType;
            entity.ContentJson = dto.ContentJson; entity.IsActive = dto.IsActive; entity.Description = dto.Description;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<ClinicalTemplateDto>.Success(MapTemplate(entity));
        }
        catch (Exception ex) { return OperationResult<ClinicalTemplateDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync ignores IsDeleted, so deleting an already deleted id succeeds again and
            // refreshes ModifiedAt.
            var e = await _ctx.Set<ClinicalTemplate>().FindAsync(new object[] { id }, ct);
            if (e is null) { var r = new OperationResult(); r.AddNotFoundError("ClinicalTemplate"); return r; }
            e.IsDeleted = true; e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct); return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Called inside the query projections, where EF Core runs it on the client after each row is
    /// loaded.
    /// </summary>
    private static ClinicalTemplateDto MapTemplate(ClinicalTemplate t) => new()
    {
        Id = t.Id, Name = t.Name, Category = t.Category, TemplateType = t.TemplateType,
        ContentJson = t.ContentJson, IsSystemTemplate = t.IsSystemTemplate, IsActive = t.IsActive, Description = t.Description
    };
}
