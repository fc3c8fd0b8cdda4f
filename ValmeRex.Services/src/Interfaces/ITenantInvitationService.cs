using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Tenant invitations: tokenized invites a clinic manager sends to an existing account.
/// Creating or renewing an invitation returns a shareable link.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface ITenantInvitationService
{
    // ---- Host / server-portal side (desktop Administration) ----
    Task<OperationResult<TenantInvitationShareDto>> CreateAsync(TenantInvitationCreateDto dto, [RemoteCaller] Guid actorUserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The sender is the RemoteCaller parameter; the client passes no other filter.
    /// </summary>
    Task<OperationResult<List<TenantInvitationDto>>> GetSentAsync([RemoteCaller] Guid actorUserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Like CreateAsync, renewing returns a shareable link; here culture is passed as its own
    /// argument.
    /// </summary>
    Task<OperationResult<TenantInvitationShareDto>> RenewAsync(Guid invitationId, string culture, [RemoteCaller] Guid actorUserId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Revoking returns no payload, only success or failure.
    /// </summary>
    Task<OperationResult> RevokeAsync(Guid invitationId, [RemoteCaller] Guid actorUserId, CancellationToken cancellationToken = default);

    // ---- Server-portal side (hosts the invite landing page) ----
    /// <summary>Resolve a token for the landing page.</summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult<TenantInvitationPreviewDto>> PreviewAsync(string token, CancellationToken cancellationToken = default);
    /// <summary>Accept via a shared link by the signed-in recipient account.</summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult<TenantInvitationPreviewDto>> AcceptLinkAsync(string token, [RemoteCaller] Guid userId, CancellationToken cancellationToken = default);

    // ---- Server-portal side: in-app alert (invited accounts resolve by UserId) ----
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult<List<TenantInvitationDto>>> GetPendingForUserAsync([RemoteCaller] Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Accepts by invitation id for the signed-in account. This is the in-app route beside
    /// AcceptLinkAsync, which accepts by token.
    /// </summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult> AcceptAsync(Guid invitationId, [RemoteCaller] Guid userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// There is no token-based decline; declining goes by invitation id on the in-app route.
    /// </summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult> DeclineAsync(Guid invitationId, [RemoteCaller] Guid userId, CancellationToken cancellationToken = default);
}
