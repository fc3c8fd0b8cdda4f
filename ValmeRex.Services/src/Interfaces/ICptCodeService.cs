using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// CPT code catalogue contract exposed remotely at Billing access: search with an optional term
/// that defaults to null, then create, update and delete. Update takes the id separately from the
/// DTO, and every call returns an OperationResult.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface ICptCodeService
{
    /// <summary>CPT code catalogue search.</summary>
    Task<OperationResult<IEnumerable<CptCodeDto>>> SearchCodesAsync(string? searchTerm = null, CancellationToken cancellationToken = default);
    Task<OperationResult<CptCodeDto>> CreateCodeAsync(CptCodeDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<CptCodeDto>> UpdateCodeAsync(Guid id, CptCodeDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteCodeAsync(Guid id, CancellationToken cancellationToken = default);
}
