/*
 * Provides create, read, update and delete operations for fee schedules and their line items over
 * two repositories, and returns every outcome wrapped in an OperationResult instead of throwing.
 * Each public method catches any exception and turns its message into a failure result, and a
 * missing record on lookup or update becomes a not-found error. Reads eagerly include related
 * navigations so the two private mappers can fill derived fields such as item counts and linked
 * service or provider names. Updates copy only a fixed subset of DTO fields onto the stored
 * entity.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;


public class FeeScheduleService : IFeeScheduleService
{
    /// <summary>
    /// Schedule repository; its Query() is the source for schedule reads together with their Items
    /// collection.
    /// </summary>
    private readonly IRepository<FeeSchedule> _scheduleRepo;
    /// <summary>
    /// Item repository, used for item CRUD and also by UpdateScheduleAsync to count a schedule's
    /// items directly.
    /// </summary>
    private readonly IRepository<FeeScheduleItem> _itemRepo;

    public FeeScheduleService(IRepository<FeeSchedule> scheduleRepo, IRepository<FeeScheduleItem> itemRepo)
    {
        _scheduleRepo = scheduleRepo;
        _itemRepo = itemRepo;
    }


    #region Fee Schedules

    public async Task<OperationResult<IEnumerable<FeeScheduleDto>>> GetSchedulesAsync(CancellationToken ct = default)
    {
        try
        {
            // Items is included so MapScheduleToDto reports the real item count for each schedule
            // instead of 0; results come back sorted by Name.
            var list = await _scheduleRepo.Query().Include(e => e.Items).OrderBy(e => e.Name).ToListAsync(ct);
            return OperationResult<IEnumerable<FeeScheduleDto>>.Success(list.Select(MapScheduleToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<FeeScheduleDto>>.Failure(ex.Message); }
    }


    public async Task<OperationResult<FeeScheduleDto>> GetScheduleByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _scheduleRepo.Query().Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id, ct);
            // A missing id yields a result carrying a not-found error for FeeSchedule rather than
            // a null payload.
            if (entity == null) { var r = new OperationResult<FeeScheduleDto>(); r.AddNotFoundError(nameof(FeeSchedule)); return r; }
            return OperationResult<FeeScheduleDto>.Success(MapScheduleToDto(entity));
        }
        catch (Exception ex) { return OperationResult<FeeScheduleDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult<FeeScheduleDto>> CreateScheduleAsync(FeeScheduleDto dto, CancellationToken ct = default)
    {
        try
        {
            // Id and Items are not taken from the DTO; the response is mapped from the entity
            // AddAsync returns, so its ItemCount is whatever Items that entity holds, or 0 when
            // null.
            var entity = new FeeSchedule { Name = dto.Name, Description = dto.Description, Currency = dto.Currency, EffectiveFrom = dto.EffectiveFrom, EffectiveTo = dto.EffectiveTo, IsActive = dto.IsActive };
            return OperationResult<FeeScheduleDto>.Success(MapScheduleToDto(await _scheduleRepo.AddAsync(entity, ct)));
        }
        catch (Exception ex) { return OperationResult<FeeScheduleDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult<FeeScheduleDto>> UpdateScheduleAsync(Guid id, FeeScheduleDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _scheduleRepo.GetByIdAsync(id, ct);
            if (entity == null) { var r = new OperationResult<FeeScheduleDto>(); r.AddNotFoundError(nameof(FeeSchedule)); return r; }
            // EffectiveFrom is not among the copied fields, so it keeps its creation value; the
            // other DTO fields except Id and ItemCount overwrite the stored schedule.
            entity.Name = dto.Name; entity.Description = dto.Description; entity.Currency = dto.Currency; entity.EffectiveTo = dto.EffectiveTo; entity.IsActive = dto.IsActive;
            // ModifiedAt is stamped in UTC before the update so the saved row carries the change
            // time.
            entity.ModifiedAt = DateTime.UtcNow;
            await _scheduleRepo.UpdateAsync(entity, ct);
            var result = MapScheduleToDto(entity);
            // The lookup above has no Include of Items, so the count comes from a separate query
            // on the item table and replaces the value the mapper derived; for example, three
            // items with this FeeScheduleId give ItemCount 3.
            result.ItemCount = await _itemRepo.Query().CountAsync(i => i.FeeScheduleId == id, ct);
            return OperationResult<FeeScheduleDto>.Success(result);
        }
        catch (Exception ex) { return OperationResult<FeeScheduleDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult> DeleteScheduleAsync(Guid id, CancellationToken ct = default)
    {
        // Success is reported whenever DeleteAsync returns without throwing; only an exception
        // produces a failure.
        try { await _scheduleRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }


    #endregion




    #region Fee Schedule Items

    public async Task<OperationResult<IEnumerable<FeeScheduleItemDto>>> GetScheduleItemsAsync(Guid feeScheduleId, CancellationToken ct = default)
    {
        try
        {
            // Service and InsuranceProvider are included so MapItemToDto can fill their names;
            // rows are limited to one schedule and ordered by ServiceCode.
            var list = await _itemRepo.Query().Include(e => e.Service).Include(e => e.InsuranceProvider)
                .Where(e => e.FeeScheduleId == feeScheduleId).OrderBy(e => e.ServiceCode).ToListAsync(ct);
            return OperationResult<IEnumerable<FeeScheduleItemDto>>.Success(list.Select(MapItemToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<FeeScheduleItemDto>>.Failure(ex.Message); }
    }


    public async Task<OperationResult<FeeScheduleItemDto>> CreateItemAsync(FeeScheduleItemDto dto, CancellationToken ct = default)
    {
        try
        {
            // The entity's ServiceName is taken from the DTO's ServiceName2; the DTO's ServiceName
            // is only an output filled from the linked Service.
            var entity = new FeeScheduleItem { FeeScheduleId = dto.FeeScheduleId, ServiceId = dto.ServiceId, InsuranceProviderId = dto.InsuranceProviderId, ServiceCode = dto.ServiceCode, ServiceName = dto.ServiceName2, StandardPrice = dto.StandardPrice, InsurancePrice = dto.InsurancePrice, MinPrice = dto.MinPrice, MaxPrice = dto.MaxPrice, IsActive = dto.IsActive, Notes = dto.Notes };
            return OperationResult<FeeScheduleItemDto>.Success(MapItemToDto(await _itemRepo.AddAsync(entity, ct)));
        }
        catch (Exception ex) { return OperationResult<FeeScheduleItemDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult<FeeScheduleItemDto>> UpdateItemAsync(Guid id, FeeScheduleItemDto dto, CancellationToken ct = default)
    {
        try
        {
            var entity = await _itemRepo.GetByIdAsync(id, ct);
            if (entity == null) { var r = new OperationResult<FeeScheduleItemDto>(); r.AddNotFoundError(nameof(FeeScheduleItem)); return r; }
            // Only the four prices, IsActive and Notes change; the schedule, service, provider,
            // code and stored name of an existing item stay as created.
            entity.StandardPrice = dto.StandardPrice; entity.InsurancePrice = dto.InsurancePrice; entity.MinPrice = dto.MinPrice; entity.MaxPrice = dto.MaxPrice;
            entity.IsActive = dto.IsActive; entity.Notes = dto.Notes;
            entity.ModifiedAt = DateTime.UtcNow;
            await _itemRepo.UpdateAsync(entity, ct);
            // The names in the response come from Service and InsuranceProvider on the fetched
            // entity, so they are null unless those navigations were loaded.
            return OperationResult<FeeScheduleItemDto>.Success(MapItemToDto(entity));
        }
        catch (Exception ex) { return OperationResult<FeeScheduleItemDto>.Failure(ex.Message); }
    }


    public async Task<OperationResult> DeleteItemAsync(Guid id, CancellationToken ct = default)
    {
        try { await _itemRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }


    #endregion




    #region Mapping

    /// <summary>
    /// A null Items collection gives ItemCount 0 rather than a null reference error.
    /// </summary>
    private static FeeScheduleDto MapScheduleToDto(FeeSchedule e) => new()
    {
        Id = e.Id, Name = e.Name, Description = e.Description, Currency = e.Currency, EffectiveFrom = e.EffectiveFrom,
        EffectiveTo = e.EffectiveTo, IsActive = e.IsActive, ItemCount = e.Items?.Count ?? 0
    };


    /// <summary>
    /// Fills ServiceName and InsuranceProviderName from the navigations, null when either is not
    /// loaded, and copies the item's own stored ServiceName into ServiceName2.
    /// </summary>
    private static FeeScheduleItemDto MapItemToDto(FeeScheduleItem e)
    {
        return new()
        {
            Id = e.Id, FeeScheduleId = e.FeeScheduleId, ServiceId = e.ServiceId, ServiceName = e.Service?.Name,
            InsuranceProviderId = e.InsuranceProviderId, InsuranceProviderName = e.InsuranceProvider?.Name,
            ServiceCode = e.ServiceCode, ServiceName2 = e.ServiceName, StandardPrice = e.StandardPrice,
            InsurancePrice = e.InsurancePrice, MinPrice = e.MinPrice, MaxPrice = e.MaxPrice, IsActive = e.IsActive, Notes = e.Notes
        };
    }


    #endregion
}
