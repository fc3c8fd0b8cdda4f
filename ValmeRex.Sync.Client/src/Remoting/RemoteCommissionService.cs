#nullable disable

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteCommissionService : ICommissionService
{
    private const string Service = "CommissionService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteCommissionService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }
    public Task<OperationResult<CommissionReportDto>> GetReportAsync(DateTime from, DateTime to, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<CommissionReportDto>(Service, "GetReportAsync", new Dictionary<string, object?> { ["from"] = from, ["to"] = to }, cancellationToken);
    public Task<OperationResult<List<CommissionClinicianDto>>> GetCliniciansAsync(System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<List<CommissionClinicianDto>>(Service, "GetCliniciansAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult> SetDefaultPercentAsync(Guid employeeId, decimal? percent, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "SetDefaultPercentAsync", new Dictionary<string, object?> { ["employeeId"] = employeeId, ["percent"] = percent }, cancellationToken);
    public Task<OperationResult<List<CommissionRuleDto>>> GetRulesAsync(System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<List<CommissionRuleDto>>(Service, "GetRulesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<CommissionRuleDto>> SaveRuleAsync(CommissionRuleDto dto, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<CommissionRuleDto>(Service, "SaveRuleAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteRuleAsync(Guid id, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteRuleAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
}
