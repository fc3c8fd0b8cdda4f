/*
 * Declares a FrontDesk-tagged remote contract for room utilization records. Records can be listed
 * in full or between a start and an end date, saved through one create-or-update call with its own
 * DTO, or deleted by id.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IRoomUtilizationService
{
    Task<OperationResult<IEnumerable<RoomUtilizationDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<IEnumerable<RoomUtilizationDto>>> GetByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct = default);
    Task<OperationResult<RoomUtilizationDto>> CreateOrUpdateAsync(RoomUtilizationCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
