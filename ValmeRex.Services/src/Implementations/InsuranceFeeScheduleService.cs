/*
 * Reads and writes insurance fee schedules and their line items through one shared
 * ServerDbContext, and wraps every result in an OperationResult. This service never removes rows:
 * deleting sets IsDeleted, and reads hide flagged schedules in their queries and flagged items in
 * MapFeeSchedule. Writes save first and then build their result. CreateOrUpdateAsync returns by
 * calling GetByIdAsync, so a saved schedule comes back in the same shape a later read would give.
 * Any exception is caught and turned into a Failure that carries its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class InsuranceFeeScheduleService : IInsuranceFeeScheduleService
{
    private readonly ServerDbContext _ctx;

    public InsuranceFeeScheduleService(ServerDbContext context) => _ctx = context;

    public async Task<OperationResult<IEnumerable<InsuranceFeeScheduleDto>>> GetByProviderAsync(Guid insuranceProviderId, CancellationToken ct = default)
    {
        try
        {
            // Results are sorted newest effective date first; an unknown provider id gives an
            // empty successful list, not a not-found result.
            var list = await _ctx.Set<InsuranceFeeSchedule>()
                .Include(f => f.InsuranceProvider)
                .Include(f => f.Items)
                .Where(f => f.InsuranceProviderId == insuranceProviderId && !f.IsDeleted)
                .OrderByDescending(f => f.EffectiveDate)
                .Select(f => MapFeeSchedule(f))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<InsuranceFeeScheduleDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<InsuranceFeeScheduleDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<InsuranceFeeScheduleDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var f = await _ctx.Set<InsuranceFeeSchedule>()
                .Include(x => x.InsuranceProvider)
                .Include(x => x.Items)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            // Missing and soft-deleted schedules both produce the same not-found error.
            if (f is null) { var r = new OperationResult<InsuranceFeeScheduleDto>(); r.AddNotFoundError(nameof(InsuranceFeeSchedule)); return r; }
            return OperationResult<InsuranceFeeScheduleDto>.Success(MapFeeSchedule(f));
        }
        catch (Exception ex) { return OperationResult<InsuranceFeeScheduleDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<InsuranceFeeScheduleDto>> CreateOrUpdateAsync(InsuranceFeeScheduleCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            InsuranceFeeSchedule entity;
            // A supplied Id means update. FindAsync does not filter on IsDeleted, so a flagged
            // schedule can still be edited here, but the reload at the end then reports it as not
            // found.
            if (dto.Id.HasValue)
            {
                var existing = await _ctx.Set<InsuranceFeeSchedule>().FindAsync(new object[] { dto.Id.Value }, ct);
                // An unknown Id throws so that the catch below turns it into a Failure with the
                // message "Not found", rather than the not-found error the getters use.
                entity = existing ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                // New schedules always start Active, and an update here never changes Status.
                entity = new InsuranceFeeSchedule { Status = FeeScheduleStatus.Active };
                _ctx.Set<InsuranceFeeSchedule>().Add(entity);
            }
            // Every editable field is copied from the DTO unconditionally, so the DTO must carry
            // the full intended state; it does not patch only the fields it sets.
            entity.InsuranceProviderId = dto.InsuranceProviderId;
            entity.Name = dto.Name;
            entity.EffectiveDate = dto.EffectiveDate;
            entity.ExpirationDate = dto.ExpirationDate;
            entity.Notes = dto.Notes;
            await _ctx.SaveChangesAsync(ct);
            // The saved schedule is reloaded with its provider and items, so the returned DTO
            // carries the provider name and the current item list.
            return await GetByIdAsync(entity.Id, ct);
        }
        catch (Exception ex) { return OperationResult<InsuranceFeeScheduleDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<FeeScheduleItemDto>> AddItemAsync(FeeScheduleItemCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The parent schedule id is stored exactly as given; nothing here reads the schedule
            // or checks its IsDeleted flag.
            var entity = new FeeScheduleItem
            {
                InsuranceFeeScheduleId = dto.InsuranceFeeScheduleId,
                ProcedureCode = dto.ProcedureCode,
                ProcedureDescription = dto.ProcedureDescription,
                ContractedRate = dto.ContractedRate,
                MaxAllowedAmount = dto.MaxAllowedAmount,
                CopayAmount = dto.CopayAmount,
                CoveragePercentage = dto.CoveragePercentage,
                RequiresPreAuth = dto.RequiresPreAuth
            };
            _ctx.Set<FeeScheduleItem>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // The returned DTO is built from the in-memory entity after saving, not re-read from
            // the database.
            return OperationResult<FeeScheduleItemDto>.Success(new FeeScheduleItemDto
            {
                Id = entity.Id,
                ProcedureCode = entity.ProcedureCode,
                ProcedureDescription = entity.ProcedureDescription,
                ContractedRate = entity.ContractedRate,
                MaxAllowedAmount = entity.MaxAllowedAmount,
                CopayAmount = entity.CopayAmount,
                CoveragePercentage = entity.CoveragePercentage,
                RequiresPreAuth = entity.RequiresPreAuth
            });
        }
        catch (Exception ex) { return OperationResult<FeeScheduleItemDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> RemoveItemAsync(Guid itemId, CancellationToken ct = default)
    {
        try
        {
            // FindAsync ignores IsDeleted, so removing an item that is already removed succeeds
            // again and only refreshes ModifiedAt.
            var item = await _ctx.Set<FeeScheduleItem>().FindAsync(new object[] { itemId }, ct);
            if (item is null) { var r = new OperationResult(); r.AddNotFoundError(nameof(FeeScheduleItem)); return r; }
            item.IsDeleted = true; item.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Only the schedule is flagged. Its items keep IsDeleted false, but they drop out of
            // reads because the getters filter out the schedule itself.
            var f = await _ctx.Set<InsuranceFeeSchedule>().FindAsync(new object[] { id }, ct);
            if (f is null) { var r = new OperationResult(); r.AddNotFoundError(nameof(InsuranceFeeSchedule)); return r; }
            f.IsDeleted = true; f.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// The provider name falls back to an empty string when the navigation is null, and items
    /// flagged as deleted are left out of the Items list.
    /// </summary>
    private static InsuranceFeeScheduleDto MapFeeSchedule(InsuranceFeeSchedule f) => new()
    {
        Id = f.Id,
        InsuranceProviderId = f.InsuranceProviderId,
        InsuranceProviderName = f.InsuranceProvider?.Name ?? "",
        Name = f.Name,
        EffectiveDate = f.EffectiveDate,
        ExpirationDate = f.ExpirationDate,
        Status = f.Status,
        Items = f.Items.Where(i => !i.IsDeleted).Select(i => new FeeScheduleItemDto
        {
            Id = i.Id,
            ProcedureCode = i.ProcedureCode,
            ProcedureDescription = i.ProcedureDescription,
            ContractedRate = i.ContractedRate,
            MaxAllowedAmount = i.MaxAllowedAmount,
            CopayAmount = i.CopayAmount,
            CoveragePercentage = i.CoveragePercentage,
            RequiresPreAuth = i.RequiresPreAuth
        }).ToList()
    };
}
