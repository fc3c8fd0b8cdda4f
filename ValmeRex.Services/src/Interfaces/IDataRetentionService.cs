/*
 * Contract for retention policies, running a policy on demand and reading purge logs, exposed
 * remotely at Administration access. ExecutePolicyAsync returns a PurgeLogDto in its result, the
 * same type that GetPurgeLogsAsync lists.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Retention-rule lifecycle: <see cref="RetentionPolicyDto"/> administration,
/// policy execution (run now) and the <see cref="PurgeLogDto"/> audit trail.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IDataRetentionService
{
    Task<OperationResult<IEnumerable<RetentionPolicyDto>>> GetPoliciesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<RetentionPolicyDto>> CreatePolicyAsync(RetentionPolicyDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<RetentionPolicyDto>> UpdatePolicyAsync(RetentionPolicyDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePolicyAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The executing user comes through a RemoteCaller parameter, which defaults to null when the
    /// caller passes none.
    /// </summary>
    Task<OperationResult<PurgeLogDto>> ExecutePolicyAsync(Guid policyId, [RemoteCaller] Guid? executedByUserId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<PurgeLogDto>>> GetPurgeLogsAsync(CancellationToken cancellationToken = default);
}
