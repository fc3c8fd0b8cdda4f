using System.CodeDom.Compiler;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Remote implementation of the <see cref="IDirectMessagingService"/> contract. Each method passes its arguments by name to <see cref="RemoteServiceInvoker"/> and returns the typed result.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDirectMessagingService : IDirectMessagingService
{
    private const string Service = "DirectMessagingService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteDirectMessagingService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<DirectMessageDto>>> GetMessagesAsync(bool? isIncoming, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DirectMessageDto>>(Service, "GetMessagesAsync", new Dictionary<string, object?>()
        {
            ["isIncoming"] = isIncoming
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DirectMessageDto>> GetMessageByIdAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DirectMessageDto>(Service, "GetMessageByIdAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DirectMessageDto>> SendMessageAsync(DirectMessageDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DirectMessageDto>(Service, "SendMessageAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteMessageAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteMessageAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<DirectAddressDto>>> GetAddressBookAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DirectAddressDto>>(Service, "GetAddressBookAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DirectAddressDto>> CreateAddressAsync(DirectAddressDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DirectAddressDto>(Service, "CreateAddressAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteAddressAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAddressAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }
}
