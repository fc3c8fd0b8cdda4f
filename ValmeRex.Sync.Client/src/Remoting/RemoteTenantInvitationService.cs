/*
 * Implements the tenant invitation service interface on the client by relaying some calls through
 * the RemoteServiceInvoker it is given. Create, sent-list, renew and revoke each call the invoker
 * with four things: the constant service name, the method's own name as a string, a new dictionary
 * of arguments keyed by parameter name, and the caller's cancellation token. Preview, link
 * acceptance, pending lookup, accept and decline never use the invoker instance. Instead they
 * return the invoker's static server-only result.
 */
#pragma warning disable
namespace ValmeRex.Sync.Client.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteTenantInvitationService : ITenantInvitationService {
    /// <summary>
    /// Sent as the service name with every forwarded call in this class, paired with the per-method
    /// name strings.
    /// </summary>
    private const string Service = "TenantInvitationService";
    private readonly RemoteServiceInvoker _invoker;
    /// <summary>
    /// The class holds no other state; each method either forwards to this invoker or ignores it.
    /// </summary>
    public RemoteTenantInvitationService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    /// <summary>
    /// The actor id goes alongside the DTO as its own argument; a null dto is still placed in the
    /// dictionary under its key rather than omitted.
    /// </summary>
    public Task<OperationResult<TenantInvitationShareDto>> CreateAsync(TenantInvitationCreateDto dto, Guid actorUserId, CancellationToken cancellationToken) => _invoker.InvokeAsync<TenantInvitationShareDto>(Service, "CreateAsync", new Dictionary<string, object?>{ ["dto"] = dto, ["actorUserId"] = actorUserId }, cancellationToken);
    public Task<OperationResult<List<TenantInvitationDto>>> GetSentAsync(Guid actorUserId, CancellationToken cancellationToken) => _invoker.InvokeAsync<List<TenantInvitationDto>>(Service, "GetSentAsync", new Dictionary<string, object?>{ ["actorUserId"] = actorUserId }, cancellationToken);
    /// <summary>
    /// Renew carries a culture string as well as the ids and returns a share DTO, just as create
    /// does.
    /// </summary>
    public Task<OperationResult<TenantInvitationShareDto>> RenewAsync(Guid invitationId, string culture, Guid actorUserId, CancellationToken cancellationToken) => _invoker.InvokeAsync<TenantInvitationShareDto>(Service, "RenewAsync", new Dictionary<string, object?>{ ["invitationId"] = invitationId, ["culture"] = culture, ["actorUserId"] = actorUserId }, cancellationToken);
    /// <summary>
    /// Revoke uses the non-generic overload, so the caller gets a plain OperationResult with no
    /// payload.
    /// </summary>
    public Task<OperationResult> RevokeAsync(Guid invitationId, Guid actorUserId, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "RevokeAsync", new Dictionary<string, object?>{ ["invitationId"] = invitationId, ["actorUserId"] = actorUserId }, cancellationToken);
    /// <summary>
    /// This method and the four below discard their token, ids and cancellation token. None of them
    /// contacts the invoker; each returns ServerOnlyResult, typed to match what the interface
    /// expects.
    /// </summary>
    public Task<OperationResult<TenantInvitationPreviewDto>> PreviewAsync(string token, CancellationToken cancellationToken) => RemoteServiceInvoker.ServerOnlyResult<TenantInvitationPreviewDto>();
    public Task<OperationResult<TenantInvitationPreviewDto>> AcceptLinkAsync(string token, Guid userId, CancellationToken cancellationToken) => RemoteServiceInvoker.ServerOnlyResult<TenantInvitationPreviewDto>();
    public Task<OperationResult<List<TenantInvitationDto>>> GetPendingForUserAsync(Guid userId, CancellationToken cancellationToken) => RemoteServiceInvoker.ServerOnlyResult<List<TenantInvitationDto>>();
    public Task<OperationResult> AcceptAsync(Guid invitationId, Guid userId, CancellationToken cancellationToken) => RemoteServiceInvoker.ServerOnlyResult();
    public Task<OperationResult> DeclineAsync(Guid invitationId, Guid userId, CancellationToken cancellationToken) => RemoteServiceInvoker.ServerOnlyResult();
}
