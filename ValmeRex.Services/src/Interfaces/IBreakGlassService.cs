/*
 * Declares Clinical-level break-glass access: list logs in an optional date window, request access
 * for a [RemoteCaller] user, and revoke or review an entry by id.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IBreakGlassService
{
    Task<OperationResult<IEnumerable<BreakGlassAccessDto>>> GetAccessLogsAsync(DateTime? from = null, DateTime? to = null, CancellationToken ct = default);
    Task<OperationResult<BreakGlassAccessDto>> RequestAccessAsync(BreakGlassCreateDto dto, [RemoteCaller] Guid? userId = null, CancellationToken ct = default);
    Task<OperationResult> RevokeAccessAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> ReviewAccessAsync(Guid id, string reviewNotes, CancellationToken ct = default);
}
