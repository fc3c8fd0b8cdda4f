/*
 * Declares a FrontDesk-tagged remote contract for recalls due, follow-ups due, recall status,
 * retention figures and an on-demand run. Both due lists look ahead 14 days unless daysAhead is
 * given. SetStatusAsync takes the RecallStatus enum from the data models namespace.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IRecallService
{
    Task<OperationResult<List<RecallDueDto>>> GetDueAsync(
        int daysAhead = 14, CancellationToken cancellationToken = default);

    Task<OperationResult<List<FollowUpDueDto>>> GetFollowUpsDueAsync(
        int daysAhead = 14, CancellationToken cancellationToken = default);

    Task<OperationResult> SetStatusAsync(
        Guid recallId, RecallStatus status, CancellationToken cancellationToken = default);

    Task<OperationResult<RetentionDto>> GetRetentionAsync(CancellationToken cancellationToken = default);

    Task<OperationResult<RecallRunResultDto>> RunNowAsync(CancellationToken cancellationToken = default);
}
