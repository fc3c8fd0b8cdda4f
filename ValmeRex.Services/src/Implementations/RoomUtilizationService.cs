/*
 * Records and queries room usage periods through the server database context, and returns
 * OperationResult wrappers. GetAllAsync lists every period newest first, while GetByDateRangeAsync
 * returns the periods that start within a range, in time order. Both skip soft-deleted rows.
 * CreateOrUpdateAsync inserts or updates based on the DTO's Id, and DeleteAsync only flags rows.
 * Every returned DTO is built by MapRoom, which also works out whether the room is currently in
 * use.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;
public class RoomUtilizationService : IRoomUtilizationService
{
    private readonly ServerDbContext _ctx;
    public RoomUtilizationService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<RoomUtilizationDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try { return OperationResult<IEnumerable<RoomUtilizationDto>>.Success(await _ctx.Set<RoomUtilization>().Where(r => !r.IsDeleted).OrderByDescending(r => r.StartTime).Select(r => MapRoom(r)).ToListAsync(ct)); }
        catch (Exception ex) { return OperationResult<IEnumerable<RoomUtilizationDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<RoomUtilizationDto>>> GetByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct = default)
    {
        // Only StartTime is tested, so a period that began before start is left out even if it
        // runs into the range. The upper bound is DateRanges.EndOfDay(end) rather than end itself.
        try { return OperationResult<IEnumerable<RoomUtilizationDto>>.Success(await _ctx.Set<RoomUtilization>().Where(r => r.StartTime >= start && r.StartTime <= DateRanges.EndOfDay(end) && !r.IsDeleted).OrderBy(r => r.StartTime).Select(r => MapRoom(r)).ToListAsync(ct)); }
        catch (Exception ex) { return OperationResult<IEnumerable<RoomUtilizationDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<RoomUtilizationDto>> CreateOrUpdateAsync(RoomUtilizationCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            RoomUtilization entity;
            // A null or empty Id inserts a new period, and any other value must name an existing
            // row.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // An unknown key falls back to a new object with an empty Id, which is reported as
                // not found without saving.
                entity = await _ctx.Set<RoomUtilization>().FindAsync([dto.Id.Value], ct) ?? new RoomUtilization();
                if (entity.Id == Guid.Empty) { var notFound = new OperationResult<RoomUtilizationDto>(); notFound.AddNotFoundError("RoomUtilization"); return notFound; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new RoomUtilization(); _ctx.Set<RoomUtilization>().Add(entity); }
            // BookingId and EmployeeId are stored but are not part of the returned DTO. A null
            // EndTime is read by MapRoom as a period still in progress.
            entity.RoomName = dto.RoomName; entity.RoomType = dto.RoomType;
            entity.BookingId = dto.BookingId; entity.EmployeeId = dto.EmployeeId;
            entity.StartTime = dto.StartTime; entity.EndTime = dto.EndTime; entity.Notes = dto.Notes;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<RoomUtilizationDto>.Success(MapRoom(entity));
        }
        catch (Exception ex) { return OperationResult<RoomUtilizationDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try { var entity = await _ctx.Set<RoomUtilization>().FindAsync([id], ct); if (entity is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("RoomUtilization"); return notFound; } entity.IsDeleted = true; entity.ModifiedAt = DateTime.UtcNow; await _ctx.SaveChangesAsync(ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// IsOccupied is computed at mapping time against the current UTC clock. A period with no
    /// EndTime, or one ending after now, counts as occupied, so the same row can read as occupied
    /// in one call and free in a later one.
    /// </summary>
    private static RoomUtilizationDto MapRoom(RoomUtilization r) => new() { Id = r.Id, RoomName = r.RoomName, RoomType = r.RoomType, StartTime = r.StartTime, EndTime = r.EndTime, IsOccupied = r.EndTime is null || r.EndTime > DateTime.UtcNow, Notes = r.Notes };
}
