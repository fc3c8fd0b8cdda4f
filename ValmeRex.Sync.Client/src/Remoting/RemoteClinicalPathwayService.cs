using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicalPathwayService : ValmeRexalPathwayService
{
    private const string Service = "ClinicalPathwayService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicalPathwayService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClinicalPathwayDto>>> GetAllAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalPathwayDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public Task<OperationResult<ClinicalPathwayDto>> GetByIdAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ClinicalPathwayDto>(Service, "GetByIdAsync", new Dictionary<string, object?> { [nameof(id)] = id }, ct);
    }

    public Task<OperationResult<ClinicalPathwayDto>> CreateOrUpdateAsync(ClinicalPathwayCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ClinicalPathwayDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, ct);
    }

    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { [nameof(id)] = id }, ct);
    }

    public Task<OperationResult<IEnumerable<PatientPathwayDto>>> GetPatientPathwaysAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<PatientPathwayDto>>(Service, "GetPatientPathwaysAsync", new Dictionary<string, object?> { [nameof(patientId)] = patientId }, ct);
    }

    public Task<OperationResult<PatientPathwayDto>> EnrollPatientAsync(PatientPathwayCreateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<PatientPathwayDto>(Service, "EnrollPatientAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, ct);
    }

    public Task<OperationResult> AdvanceStepAsync(Guid patientPathwayId, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "AdvanceStepAsync", new Dictionary<string, object?> { [nameof(patientPathwayId)] = patientPathwayId }, ct);
    }
}
