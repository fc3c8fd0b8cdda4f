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
internal sealed class RemoteFamilyMedicalHistoryService : IFamilyMedicalHistoryService
{
    private const string Service = "FamilyMedicalHistoryService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteFamilyMedicalHistoryService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<FamilyMedicalHistoryDto>>> GetPatientFamilyHistoryAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<FamilyMedicalHistoryDto>>(Service, nameof(IFamilyMedicalHistoryService.GetPatientFamilyHistoryAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    public Task<OperationResult<FamilyMedicalHistoryDto>> GetFamilyHistoryByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<FamilyMedicalHistoryDto>(Service, nameof(IFamilyMedicalHistoryService.GetFamilyHistoryByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<FamilyMedicalHistoryDto>> CreateFamilyHistoryAsync(FamilyMedicalHistoryDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FamilyMedicalHistoryDto>(Service, nameof(IFamilyMedicalHistoryService.CreateFamilyHistoryAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<FamilyMedicalHistoryDto>> UpdateFamilyHistoryAsync(Guid id, FamilyMedicalHistoryDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FamilyMedicalHistoryDto>(Service, nameof(IFamilyMedicalHistoryService.UpdateFamilyHistoryAsync), new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteFamilyHistoryAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IFamilyMedicalHistoryService.DeleteFamilyHistoryAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
