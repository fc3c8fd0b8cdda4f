namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteHealthGoalService : IHealthGoalService
{
    private const string Service = "HealthGoalService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteHealthGoalService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<PatientHealthGoalDto>>> GetPatientGoalsAsync(Guid patientId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<PatientHealthGoalDto>>(Service, nameof(IHealthGoalService.GetPatientGoalsAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<PatientHealthGoalDto>> CreateGoalAsync(PatientHealthGoalDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<PatientHealthGoalDto>(Service, nameof(IHealthGoalService.CreateGoalAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult<PatientHealthGoalDto>> UpdateGoalAsync(Guid id, PatientHealthGoalDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<PatientHealthGoalDto>(Service, nameof(IHealthGoalService.UpdateGoalAsync), new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteGoalAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, nameof(IHealthGoalService.DeleteGoalAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<HealthGoalProgressDto>> AddProgressAsync(HealthGoalProgressDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<HealthGoalProgressDto>(Service, nameof(IHealthGoalService.AddProgressAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
}
