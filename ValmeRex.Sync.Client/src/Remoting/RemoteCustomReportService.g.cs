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
/// Remote implementation of the <see cref="ICustomReportService"/> contract. Each method passes its arguments by name to <see cref="RemoteServiceInvoker"/> and returns the typed result.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteCustomReportService : ICustomReportService
{
    private const string Service = "CustomReportService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteCustomReportService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<CustomReportDto>>> GetAllAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<CustomReportDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<CustomReportDto>> GetByIdAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<CustomReportDto>(Service, "GetByIdAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<CustomReportDto>> CreateOrUpdateAsync(CustomReportCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<CustomReportDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, ct);
    }

    /// <inheritdoc />
    public Task<OperationResult<CustomReportResultDto>> RunReportAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<CustomReportResultDto>(Service, "RunReportAsync", new Dictionary<string, object?>()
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
