using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteRevenueAnalyticsService : IRevenueAnalyticsService
{
    private const string Service = "RevenueAnalyticsService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteRevenueAnalyticsService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<RevenueAnalyticsDto>> GetAnalyticsAsync(DateTime from, DateTime to, CancellationToken ct)
    {
        return _invoker.InvokeAsync<RevenueAnalyticsDto>(Service, "GetAnalyticsAsync", new Dictionary<string, object?> { ["from"] = from, ["to"] = to }, ct);
    }
}
