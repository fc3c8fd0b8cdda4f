using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDiseaseProgramService : IDiseaseProgramService
{
    private const string Service = "DiseaseProgramService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDiseaseProgramService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<DiseaseProgramDto>>> GetProgramsAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<DiseaseProgramDto>>(Service, "GetProgramsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<OperationResult<DiseaseProgramDto>> GetProgramByIdAsync(global::System.Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiseaseProgramDto>(Service, "GetProgramByIdAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, cancellationToken);
    }

    public Task<OperationResult<DiseaseProgramDto>> CreateProgramAsync(DiseaseProgramDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiseaseProgramDto>(Service, "CreateProgramAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, cancellationToken);
    }

    public Task<OperationResult<DiseaseProgramDto>> UpdateProgramAsync(global::System.Guid id, DiseaseProgramDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiseaseProgramDto>(Service, "UpdateProgramAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
            ["dto"] = dto,
        }, cancellationToken);
    }

    public Task<OperationResult> DeleteProgramAsync(global::System.Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteProgramAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, cancellationToken);
    }

    public Task<OperationResult<IEnumerable<PatientDiseaseEnrollmentDto>>> GetPatientEnrollmentsAsync(global::System.Guid patientId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<PatientDiseaseEnrollmentDto>>(Service, "GetPatientEnrollmentsAsync", new Dictionary<string, object?>
        {
            ["patientId"] = patientId,
        }, cancellationToken);
    }

    public Task<OperationResult<PatientDiseaseEnrollmentDto>> EnrollPatientAsync(PatientDiseaseEnrollmentDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<PatientDiseaseEnrollmentDto>(Service, "EnrollPatientAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, cancellationToken);
    }

    public Task<OperationResult> UnenrollPatientAsync(global::System.Guid enrollmentId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "UnenrollPatientAsync", new Dictionary<string, object?>
        {
            ["enrollmentId"] = enrollmentId,
        }, cancellationToken);
    }
}
