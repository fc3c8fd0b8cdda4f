using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Hash-chained audit entries and the check of the chain's integrity.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IAuditChainService
{
    /// <summary>
    /// The newest 500 entries matching the filters.
    /// </summary>
    Task<OperationResult<IEnumerable<AuditChainDto>>> GetAuditChainAsync(
        string? entityType = null, DateTime? from = null, DateTime? to = null,
        CancellationToken ct = default);
    Task<OperationResult<AuditChainDto>> AppendEntryAsync(
        AuditChainDto dto, CancellationToken ct = default);
    Task<OperationResult<bool>> VerifyChainIntegrityAsync(CancellationToken ct = default);
}
