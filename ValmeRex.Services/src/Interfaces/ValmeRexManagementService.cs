/*
 * Operations on the current clinic, tagged at the Administration level. Each one takes the acting
 * user's id through a parameter marked RemoteCaller.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface ValmeRexManagementService
{
    Task<OperationResult<TenantDto>> GetCurrentClinicAsync(
        [RemoteCaller] Guid actorUserId,
        CancellationToken cancellationToken = default);

    Task<OperationResult<TenantDto>> UpdateCurrentClinicAsync(
        TenantUpdateDto dto,
        [RemoteCaller] Guid actorUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletion also needs a confirmationKey string alongside the actor id.
    /// </summary>
    Task<OperationResult> DeleteCurrentClinicAsync(
        string confirmationKey,
        [RemoteCaller] Guid actorUserId,
        CancellationToken cancellationToken = default);
}
