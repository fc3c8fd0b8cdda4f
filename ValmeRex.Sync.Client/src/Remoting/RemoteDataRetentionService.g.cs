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
/// Remote implementation of the <see cref="IDataRetentionService"/> contract. Each method passes its arguments by name to <see cref="RemoteServiceInvoker"/> and returns the typed result.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDataRetentionService : IDataRetentionService
{
    private const string Service = "DataRetentionService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteDataRetentionService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<RetentionPolicyDto>>> GetPoliciesAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<RetentionPolicyDto>>(Service, "GetPoliciesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<RetentionPolicyDto>> CreatePolicyAsync(RetentionPolicyDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<RetentionPolicyDto>(Service, "CreatePolicyAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<RetentionPolicyDto>> UpdatePolicyAsync(RetentionPolicyDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<RetentionPolicyDto>(Service, "UpdatePolicyAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeletePolicyAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeletePolicyAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<PurgeLogDto>> ExecutePolicyAsync(Guid policyId, Guid? executedByUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<PurgeLogDto>(Service, "ExecutePolicyAsync", new Dictionary<string, object?>()
        {
            ["policyId"] = policyId,
            ["executedByUserId"] = executedByUserId
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<PurgeLogDto>>> GetPurgeLogsAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<PurgeLogDto>>(Service, "GetPurgeLogsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }
}
