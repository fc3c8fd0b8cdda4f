/*
 * Clinical snippet upkeep at the Clinical level, where list, save and delete each take an optional
 * userId marked RemoteCaller.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ValmeRexalSnippetService
{
    Task<OperationResult<List<ClinicalSnippetDto>>> GetSnippetsAsync([RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicalSnippetDto>> SaveSnippetAsync(ClinicalSnippetDto dto, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteSnippetAsync(Guid id, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other three members, this takes no user id, and it returns an int inside
    /// OperationResult.
    /// </summary>
    Task<OperationResult<int>> AddDentalStartersAsync(CancellationToken cancellationToken = default);
}
