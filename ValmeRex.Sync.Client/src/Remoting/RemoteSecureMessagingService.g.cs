#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.ISecureMessagingService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="ISecureMessagingService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteSecureMessagingService : ISecureMessagingService
{
    private const string Service = "SecureMessagingService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteSecureMessagingService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<IEnumerable<SecureConversationDto>>> GetConversationsAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<SecureConversationDto>>(Service, "GetConversationsAsync", RemoteServiceInvoker.NoArguments, ct);

    public Task<OperationResult<IEnumerable<SecureMessageDto>>> OpenConversationAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<SecureMessageDto>>(Service, "OpenConversationAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);

    public Task<OperationResult<SecureMessageDto>> ReplyAsync(Guid userId, Guid patientId, string body, CancellationToken ct) =>
        _invoker.InvokeAsync<SecureMessageDto>(Service, "ReplyAsync", new Dictionary<string, object?> { ["userId"] = userId, ["patientId"] = patientId, ["body"] = body }, ct);

    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    // Server-only members; these are not invoked remotely.
    public Task<OperationResult<IEnumerable<SecureMessageDto>>> GetPortalMessagesAsync(Guid patientId, CancellationToken ct) =>
        RemoteServiceInvoker.ServerOnlyResult<IEnumerable<SecureMessageDto>>();

    public Task<OperationResult<SecureMessageDto>> SendFromPatientAsync(Guid patientId, string body, CancellationToken ct) =>
        RemoteServiceInvoker.ServerOnlyResult<SecureMessageDto>();
}
#endregion
