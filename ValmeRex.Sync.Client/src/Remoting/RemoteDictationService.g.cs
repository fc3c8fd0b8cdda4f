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
/// Remote implementation of the <see cref="IDictationService"/> contract. Each method passes its arguments by name to <see cref="RemoteServiceInvoker"/> and returns the typed result.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDictationService : IDictationService
{
    private const string Service = "DictationService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteDictationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<DictationSessionDto>>> GetSessionsAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DictationSessionDto>>(Service, "GetSessionsAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<DictationSessionDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DictationSessionDto>>(Service, "GetByPatientAsync", new Dictionary<string, object?>()
        {
            ["patientId"] = patientId
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<DictationSessionDto>>> GetPatientSessionsAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DictationSessionDto>>(Service, "GetPatientSessionsAsync", new Dictionary<string, object?>()
        {
            ["patientId"] = patientId
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DictationSessionDto>> StartSessionAsync(DictationSessionCreateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DictationSessionDto>(Service, "StartSessionAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DictationSessionDto>> UpdateSessionAsync(DictationSessionUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DictationSessionDto>(Service, "UpdateSessionAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<DictationSessionDto>> CreateOrUpdateSessionAsync(DictationSessionCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DictationSessionDto>(Service, "CreateOrUpdateSessionAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> ApproveTranscriptionAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "ApproveTranscriptionAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }
}
