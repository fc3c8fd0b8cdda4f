namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteFinancialReportService : IFinancialReportService
{
    private const string Service = "FinancialReportService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteFinancialReportService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<FinancialSummaryDto>> GetFinancialSummaryAsync(DateTime from, DateTime to, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<FinancialSummaryDto>(Service, nameof(IFinancialReportService.GetFinancialSummaryAsync), new Dictionary<string, object?> { ["from"] = from, ["to"] = to }, cancellationToken);
    public Task<OperationResult<IEnumerable<AgingBucketDto>>> GetAgingReportAsync(CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<AgingBucketDto>>(Service, nameof(IFinancialReportService.GetAgingReportAsync), RemoteServiceInvoker.NoArguments, cancellationToken);
}
