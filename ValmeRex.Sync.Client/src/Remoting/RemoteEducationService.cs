using ValmeRex.Services.DTOs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Generated remote proxy for IEducationService.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteEducationService : IEducationService
{
    private const string Service = "EducationService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteEducationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<System.Collections.Generic.IEnumerable<EducationalMaterialDto>>> GetMaterialsAsync(string category, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<EducationalMaterialDto>>(
            Service, "GetMaterialsAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["category"] = category },
            cancellationToken);

    public Task<OperationResult<EducationalMaterialDto>> GetMaterialByIdAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EducationalMaterialDto>(
            Service, "GetMaterialByIdAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<EducationalMaterialDto>> CreateMaterialAsync(EducationalMaterialDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EducationalMaterialDto>(
            Service, "CreateMaterialAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<EducationalMaterialDto>> UpdateMaterialAsync(EducationalMaterialDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<EducationalMaterialDto>(
            Service, "UpdateMaterialAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult> DeleteMaterialAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "DeleteMaterialAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["id"] = id },
            cancellationToken);

    public Task<OperationResult<System.Collections.Generic.IEnumerable<PatientEducationAssignmentDto>>> GetAssignmentsByPatientAsync(System.Guid patientId, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<PatientEducationAssignmentDto>>(
            Service, "GetAssignmentsByPatientAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["patientId"] = patientId },
            cancellationToken);

    public Task<OperationResult<PatientEducationAssignmentDto>> AssignMaterialAsync(PatientEducationAssignmentCreateDto dto, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<PatientEducationAssignmentDto>(
            Service, "AssignMaterialAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto },
            cancellationToken);

    public Task<OperationResult<PatientEducationAssignmentDto>> MarkAsViewedAsync(System.Guid assignmentId, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync<PatientEducationAssignmentDto>(
            Service, "MarkAsViewedAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["assignmentId"] = assignmentId },
            cancellationToken);

    public Task<OperationResult> RemoveAssignmentAsync(System.Guid assignmentId, System.Threading.CancellationToken cancellationToken)
        => _invoker.InvokeAsync(
            Service, "RemoveAssignmentAsync",
            new System.Collections.Generic.Dictionary<string, object> { ["assignmentId"] = assignmentId },
            cancellationToken);
}
