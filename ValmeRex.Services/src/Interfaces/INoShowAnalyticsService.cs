/*
 * Reports-level contract that returns no-show analytics for the range from startDate to endDate.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Reports)]
public interface INoShowAnalyticsService
{
    Task<OperationResult<NoShowAnalyticsDto>> GetAnalyticsAsync(DateTime startDate, DateTime endDate, CancellationToken ct = default);
}
