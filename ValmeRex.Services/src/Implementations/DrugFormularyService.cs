/*
 * Provides create, read, update and delete for drug formularies and the medications they list,
 * returning every outcome as an OperationResult instead of throwing. All lookups start from the
 * Formularies and Items queries, which drop soft-deleted rows, so a deleted record is reported as
 * not found everywhere. Writes copy DTO fields onto entities through Apply or ApplyAsync, save
 * once, and then return the saved state: formularies are read again through GetFormularyByIdAsync,
 * and items are mapped from the entity. Formulary DTOs carry a count of live items, taken from one
 * grouped query for lists and from one count for a single formulary. Any exception is caught and
 * its message returned as a failure.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Drug formularies and the medications they cover. Deleting a formulary soft-deletes its items
/// with it.
/// </summary>
public class DrugFormularyService : IDrugFormularyService
{
    /// <summary>
    /// Every method uses this one context, so the entities an update or delete loads are tracked
    /// and are written by that same method's SaveChangesAsync.
    /// </summary>
    private readonly ClinicDbContext _context;

    public DrugFormularyService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Every formulary lookup starts here, so an update, delete or item creation aimed at a
    /// soft-deleted formulary ends in NotFound.
    /// </summary>
    private IQueryable<DrugFormulary> Formularies => _context.Set<DrugFormulary>().Where(f => !f.IsDeleted);
    /// <summary>
    /// Items of a deleted formulary are soft-deleted along with it by DeleteFormularyAsync, so they
    /// also drop out of this query.
    /// </summary>
    private IQueryable<FormularyItem> Items => _context.Set<FormularyItem>().Where(i => !i.IsDeleted);

    public async Task<OperationResult<IEnumerable<DrugFormularyDto>>> GetFormulariesAsync(CancellationToken ct = default)
    {
        try
        {
            // The provider is included only so MapToDto can fill InsuranceProviderName; a
            // formulary without a provider maps to a null name.
            var formularies = await Formularies.AsNoTracking()
                .Include(f => f.InsuranceProvider)
                .OrderBy(f => f.Name)
                .ToListAsync(ct);
            // Formularies with no live items are missing from the dictionary, so GetValueOrDefault
            // gives them a count of 0.
            var counts = await ItemCountsAsync(formularies.Select(f => f.Id).ToList(), ct);
            return OperationResult<IEnumerable<DrugFormularyDto>>.Success(
                formularies.Select(f => MapToDto(f, counts.GetValueOrDefault(f.Id))).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<DrugFormularyDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<DrugFormularyDto>> GetFormularyByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var formulary = await Formularies.AsNoTracking()
                .Include(f => f.InsuranceProvider)
                .FirstOrDefaultAsync(f => f.Id == id, ct);
            if (formulary == null) return NotFound<DrugFormularyDto>("DrugFormulary");
            // Only items that are not soft-deleted are counted.
            var count = await Items.CountAsync(i => i.DrugFormularyId == id, ct);
            return OperationResult<DrugFormularyDto>.Success(MapToDto(formulary, count));
        }
        catch (Exception ex) { return OperationResult<DrugFormularyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<DrugFormularyDto>> CreateFormularyAsync(DrugFormularyDto dto, CancellationToken ct = default)
    {
        try
        {
            // The name is checked before Apply because Apply calls Trim on it, which would throw
            // on null; whitespace-only names are rejected as well.
            if (string.IsNullOrWhiteSpace(dto.Name)) return OperationResult<DrugFormularyDto>.Failure("Formulary name is required.");
            // Apply never sets timestamps, so CreatedAt is set here and ModifiedAt stays unset on
            // a new formulary.
            var formulary = new DrugFormulary { CreatedAt = DateTime.UtcNow };
            Apply(formulary, dto);
            _context.Set<DrugFormulary>().Add(formulary);
            await _context.SaveChangesAsync(ct);
            // Reading the row again returns the provider name and the item count (0 for a new
            // formulary) in the same shape as the other reads.
            return await GetFormularyByIdAsync(formulary.Id, ct);
        }
        catch (Exception ex) { return OperationResult<DrugFormularyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<DrugFormularyDto>> UpdateFormularyAsync(Guid id, DrugFormularyDto dto, CancellationToken ct = default)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(dto.Name)) return OperationResult<DrugFormularyDto>.Failure("Formulary name is required.");
            // Loaded with tracking, unlike the reads, so the fields Apply sets are saved.
            var formulary = await Formularies.FirstOrDefaultAsync(f => f.Id == id, ct);
            if (formulary == null) return NotFound<DrugFormularyDto>("DrugFormulary");
            Apply(formulary, dto);
            formulary.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return await GetFormularyByIdAsync(id, ct);
        }
        catch (Exception ex) { return OperationResult<DrugFormularyDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteFormularyAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // The formulary is loaded with tracking so the flag set below is written by
            // SaveChangesAsync.
            var formulary = await Formularies.FirstOrDefaultAsync(f => f.Id == id, ct);
            if (formulary == null) return NotFound("DrugFormulary");
            // One timestamp serves the formulary and all its items, so the whole cascade shares
            // one ModifiedAt.
            var now = DateTime.UtcNow;
            formulary.IsDeleted = true;
            formulary.ModifiedAt = now;
            // Items that were already deleted are excluded by Items, so their earlier ModifiedAt
            // is left as it was.
            foreach (var item in await Items.Where(i => i.DrugFormularyId == id).ToListAsync(ct))
            {
                item.IsDeleted = true;
                item.ModifiedAt = now;
            }
            // A single save writes the formulary and its items together.
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<FormularyItemDto>>> GetFormularyItemsAsync(Guid formularyId, CancellationToken ct = default)
    {
        try
        {
            // An unknown or deleted formulary id gives a successful empty list, not NotFound; rows
            // are sorted by tier, then by name within a tier.
            var items = await Items.AsNoTracking()
                .Where(i => i.DrugFormularyId == formularyId)
                .OrderBy(i => i.TierLevel).ThenBy(i => i.MedicationName)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<FormularyItemDto>>.Success(items.Select(MapToDto).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<FormularyItemDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FormularyItemDto>> CreateItemAsync(FormularyItemDto dto, CancellationToken ct = default)
    {
        try
        {
            // The parent must exist and not be deleted; DrugFormularyId is set only here, because
            // ApplyAsync never changes it on update.
            if (!await Formularies.AnyAsync(f => f.Id == dto.DrugFormularyId, ct)) return NotFound<FormularyItemDto>("DrugFormulary");
            var item = new FormularyItem { DrugFormularyId = dto.DrugFormularyId, CreatedAt = DateTime.UtcNow };
            // ApplyAsync returns an error message or null; on an error the item is never added to
            // the context.
            var problem = await ApplyAsync(item, dto, ct);
            if (problem != null) return OperationResult<FormularyItemDto>.Failure(problem);
            _context.Set<FormularyItem>().Add(item);
            await _context.SaveChangesAsync(ct);
            return OperationResult<FormularyItemDto>.Success(MapToDto(item));
        }
        catch (Exception ex) { return OperationResult<FormularyItemDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FormularyItemDto>> UpdateItemAsync(Guid id, FormularyItemDto dto, CancellationToken ct = default)
    {
        try
        {
            var item = await Items.FirstOrDefaultAsync(i => i.Id == id, ct);
            if (item == null) return NotFound<FormularyItemDto>("FormularyItem");
            // ApplyAsync assigns nothing until every check has passed, so on failure the tracked
            // item keeps its stored values.
            var problem = await ApplyAsync(item, dto, ct);
            if (problem != null) return OperationResult<FormularyItemDto>.Failure(problem);
            item.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult<FormularyItemDto>.Success(MapToDto(item));
        }
        catch (Exception ex) { return OperationResult<FormularyItemDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteItemAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var item = await Items.FirstOrDefaultAsync(i => i.Id == id, ct);
            if (item == null) return NotFound("FormularyItem");
            item.IsDeleted = true;
            item.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Items are grouped by formulary in one database query, and only formularies with at least one
    /// live item get an entry.
    /// </summary>
    private async Task<Dictionary<Guid, int>> ItemCountsAsync(List<Guid> ids, CancellationToken ct) =>
        await Items.Where(i => ids.Contains(i.DrugFormularyId))
            .GroupBy(i => i.DrugFormularyId)
            .Select(g => new { g.Key, Count = g.Count() })
            .ToDictionaryAsync(g => g.Key, g => g.Count, ct);

    /// <summary>
    /// Only the name is trimmed; every other field, including a null InsuranceProviderId, is copied
    /// exactly as sent.
    /// </summary>
    private static void Apply(DrugFormulary formulary, DrugFormularyDto dto)
    {
        formulary.Name = dto.Name.Trim();
        formulary.Description = dto.Description;
        formulary.InsuranceProviderId = dto.InsuranceProviderId;
        formulary.EffectiveFrom = dto.EffectiveFrom;
        formulary.EffectiveTo = dto.EffectiveTo;
        formulary.IsActive = dto.IsActive;
    }

    /// <summary>
    /// A chosen medication supplies the item's name; without one the typed name is required.
    /// </summary>
    private async Task<string?> ApplyAsync(FormularyItem item, FormularyItemDto dto, CancellationToken ct)
    {
        // A null typed name stays null and fails the check below unless a medication id supplies a
        // name.
        var name = dto.MedicationName?.Trim();
        // A linked medication's stored name replaces the typed one; for example, MedicationId set
        // and MedicationName "x" stores the medication's Name, not "x".
        if (dto.MedicationId is { } medicationId)
        {
            // Only the name column is read, because nothing else from the medication is stored on
            // the item.
            var medication = await _context.Medications.AsNoTracking()
                .Where(m => m.Id == medicationId)
                .Select(m => m.Name)
                .FirstOrDefaultAsync(ct);
            if (medication == null) return "Medication not found.";
            name = medication;
        }
        // The check runs before any assignment, so a rejected request leaves the item unchanged.
        if (string.IsNullOrWhiteSpace(name)) return "Medication name is required.";

        // The id is copied even when it is null, so an update without a medication clears an
        // earlier link.
        item.MedicationId = dto.MedicationId;
        item.MedicationName = name;
        item.TierLevel = dto.TierLevel;
        item.RequiresPriorAuth = dto.RequiresPriorAuth;
        item.HasQuantityLimit = dto.HasQuantityLimit;
        item.MaxQuantityPerFill = dto.MaxQuantityPerFill;
        item.HasStepTherapy = dto.HasStepTherapy;
        item.CopayAmount = dto.CopayAmount;
        item.CoinsurancePercent = dto.CoinsurancePercent;
        item.Notes = dto.Notes;
        return null;
    }

    /// <summary>
    /// The item count is passed in because the entity does not hold it.
    /// </summary>
    private static DrugFormularyDto MapToDto(DrugFormulary f, int itemCount) => new()
    {
        Id = f.Id,
        Name = f.Name,
        Description = f.Description,
        InsuranceProviderId = f.InsuranceProviderId,
        InsuranceProviderName = f.InsuranceProvider?.Name,
        EffectiveFrom = f.EffectiveFrom,
        EffectiveTo = f.EffectiveTo,
        IsActive = f.IsActive,
        ItemCount = itemCount
    };

    private static FormularyItemDto MapToDto(FormularyItem i) => new()
    {
        Id = i.Id,
        DrugFormularyId = i.DrugFormularyId,
        MedicationId = i.MedicationId,
        MedicationName = i.MedicationName,
        TierLevel = i.TierLevel,
        RequiresPriorAuth = i.RequiresPriorAuth,
        HasQuantityLimit = i.HasQuantityLimit,
        MaxQuantityPerFill = i.MaxQuantityPerFill,
        HasStepTherapy = i.HasStepTherapy,
        CopayAmount = i.CopayAmount,
        CoinsurancePercent = i.CoinsurancePercent,
        Notes = i.Notes
    };

    /// <summary>
    /// The result carries a not-found error through AddNotFoundError instead of a plain Failure
    /// message.
    /// </summary>
    private static OperationResult NotFound(string entity)
    {
        var result = new OperationResult();
        result.AddNotFoundError(entity);
        return result;
    }

    private static OperationResult<T> NotFound<T>(string entity)
    {
        var result = new OperationResult<T>();
        result.AddNotFoundError(entity);
        return result;
    }
}
