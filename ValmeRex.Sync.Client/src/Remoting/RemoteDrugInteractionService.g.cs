using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDrugInteractionService : IDrugInteractionService
{
    private const string Service = "DrugInteractionService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDrugInteractionService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<DrugInteractionCheckResultDto>> CheckInteractionsAsync(global::System.Guid patientId, IEnumerable<string> drugNames, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DrugInteractionCheckResultDto>(Service, "CheckInteractionsAsync", new Dictionary<string, object?>
        {
            ["patientId"] = patientId,
            ["drugNames"] = drugNames,
        }, ct);
    }

    public Task<OperationResult<IEnumerable<DrugInteractionDto>>> GetKnownInteractionsAsync(string drugName, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DrugInteractionDto>>(Service, "GetKnownInteractionsAsync", new Dictionary<string, object?>
        {
            ["drugName"] = drugName,
        }, ct);
    }

    public Task<OperationResult<DrugInteractionDto>> AddInteractionAsync(DrugInteractionDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DrugInteractionDto>(Service, "AddInteractionAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult> DeleteInteractionAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteInteractionAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }

    public Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetPatientAllergiesAsync(global::System.Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<PatientAllergyDto>>(Service, "GetPatientAllergiesAsync", new Dictionary<string, object?>
        {
            ["patientId"] = patientId,
        }, ct);
    }

    public Task<OperationResult<PatientAllergyDto>> AddAllergyAsync(PatientAllergyCreateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<PatientAllergyDto>(Service, "AddAllergyAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult> DeactivateAllergyAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeactivateAllergyAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }

    public Task<OperationResult> DeleteAllergyAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAllergyAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }
}
