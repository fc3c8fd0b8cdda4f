using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicalDecisionSupportService : ValmeRexalDecisionSupportService
{
    private const string Service = "ClinicalDecisionSupportService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicalDecisionSupportService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetActiveAlertsAsync(Guid? patientId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalAlertDto>>(Service, "GetActiveAlertsAsync", new Dictionary<string, object?> { [nameof(patientId)] = patientId }, cancellationToken);
    }

    public Task<OperationResult<ClinicalAlertDto>> CreateAlertAsync(ClinicalAlertCreateDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalAlertDto>(Service, "CreateAlertAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, cancellationToken);
    }

    public Task<OperationResult<ClinicalAlertDto>> AcknowledgeAlertAsync(Guid alertId, Guid employeeId, string? notes, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalAlertDto>(Service, "AcknowledgeAlertAsync", new Dictionary<string, object?> { [nameof(alertId)] = alertId, [nameof(employeeId)] = employeeId, [nameof(notes)] = notes }, cancellationToken);
    }

    public Task<OperationResult<ClinicalAlertDto>> DismissAlertAsync(Guid alertId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalAlertDto>(Service, "DismissAlertAsync", new Dictionary<string, object?> { [nameof(alertId)] = alertId }, cancellationToken);
    }

    public Task<OperationResult<IEnumerable<ClinicalRuleDto>>> GetRulesAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalRuleDto>>(Service, "GetRulesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<OperationResult<ClinicalRuleDto>> CreateRuleAsync(ClinicalRuleDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalRuleDto>(Service, "CreateRuleAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, cancellationToken);
    }

    public Task<OperationResult<ClinicalRuleDto>> UpdateRuleAsync(ClinicalRuleDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalRuleDto>(Service, "UpdateRuleAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, cancellationToken);
    }

    public Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteRuleAsync", new Dictionary<string, object?> { [nameof(id)] = id }, cancellationToken);
    }

    public Task<OperationResult<IEnumerable<ClinicalAlertDto>>> EvaluatePatientAsync(Guid patientId, Guid? examinationId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalAlertDto>>(Service, "EvaluatePatientAsync", new Dictionary<string, object?> { [nameof(patientId)] = patientId, [nameof(examinationId)] = examinationId }, cancellationToken);
    }
}
