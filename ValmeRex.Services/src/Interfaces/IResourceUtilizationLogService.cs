/*
 * Declares a FrontDesk-tagged remote contract for resource utilization log entries. Entries can be
 * listed, optionally bounded by from and to dates, added one at a time, or deleted by id.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IResourceUtilizationLogService
{
    Task<OperationResult<IEnumerable<ResourceUtilizationLogDto>>> GetUtilizationLogsAsync(DateTime? fromDate = null, DateTime? toDate = null, CancellationToken ct = default);
    Task<OperationResult<ResourceUtilizationLogDto>> LogUtilizationAsync(ResourceUtilizationLogDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteLogAsync(Guid id, CancellationToken ct = default);
}
