/*
 * Records, lists and deletes resource utilization entries, each tied to a room, through a single
 * injected repository, and returns them as DTOs inside OperationResult. Listing builds an optional
 * date-window query, logging copies the DTO onto a new entity, and deletion passes the id straight
 * to the repository. Every method turns any thrown exception, cancellation included, into a
 * failure carrying the exception message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// خدمة إدارة سجلات استهلاك الموارد
/// </summary>
public class ResourceUtilizationLogService : IResourceUtilizationLogService
{
    private readonly IRepository<ResourceUtilizationLog> _repository;

    public ResourceUtilizationLogService(IRepository<ResourceUtilizationLog> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<ResourceUtilizationLogDto>>> GetUtilizationLogsAsync(DateTime? fromDate = null, DateTime? toDate = null, CancellationToken ct = default)
    {
        try
        {
            // Room is included so MapToDto can fill RoomName. The date filters below are added to
            // this query before it runs.
            var query = _repository.Query()
                .Include(e => e.Room)
                .AsQueryable();

            // The window keeps only logs that lie entirely inside it. With fromDate 09:00 and
            // toDate 17:00, a log from 08:00 to 12:00 is dropped because it starts before 09:00.
            // When neither date is given, every log is returned.
            if (fromDate.HasValue)
                query = query.Where(e => e.PeriodStart >= fromDate.Value);

            if (toDate.HasValue)
                query = query.Where(e => e.PeriodEnd <= toDate.Value);

            // Logs are returned with the most recent period start first.
            var logs = await query.OrderByDescending(e => e.PeriodStart).ToListAsync(ct);
            return OperationResult<IEnumerable<ResourceUtilizationLogDto>>.Success(logs.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ResourceUtilizationLogDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ResourceUtilizationLogDto>> LogUtilizationAsync(ResourceUtilizationLogDto dto, CancellationToken ct = default)
    {
        try
        {
            // Fields are copied exactly as given. UtilizationPercent is not derived from
            // BookedSlots and AvailableSlots here, so callers supply all three.
            var entity = new ResourceUtilizationLog
            {
                RoomId = dto.RoomId,
                ResourceType = dto.ResourceType,
                ResourceName = dto.ResourceName,
                PeriodStart = dto.PeriodStart,
                PeriodEnd = dto.PeriodEnd,
                UtilizationPercent = dto.UtilizationPercent,
                BookedSlots = dto.BookedSlots,
                AvailableSlots = dto.AvailableSlots,
                UsedByEmployeeName = dto.UsedByEmployeeName,
                Notes = dto.Notes
            };

            var created = await _repository.AddAsync(entity, ct);
            return OperationResult<ResourceUtilizationLogDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ResourceUtilizationLogDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteLogAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // No lookup comes before the delete, so the outcome for an unknown id rests with the
            // repository.
            await _repository.DeleteAsync(id, ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// RoomName is null whenever Room is not loaded, which can happen for the entity returned by
    /// LogUtilizationAsync, since only the listing includes Room.
    /// </summary>
    private static ResourceUtilizationLogDto MapToDto(ResourceUtilizationLog entity) => new()
    {
        Id = entity.Id,
        RoomId = entity.RoomId,
        RoomName = entity.Room?.Name,
        ResourceType = entity.ResourceType,
        ResourceName = entity.ResourceName,
        PeriodStart = entity.PeriodStart,
        PeriodEnd = entity.PeriodEnd,
        UtilizationPercent = entity.UtilizationPercent,
        BookedSlots = entity.BookedSlots,
        AvailableSlots = entity.AvailableSlots,
        UsedByEmployeeName = entity.UsedByEmployeeName,
        Notes = entity.Notes
    };
}
