using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAllergyService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAllergyService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAllergyService : IAllergyService
{
    private const string Service = "AllergyService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAllergyService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AllergenDto>>> GetAllAllergensAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AllergenDto>>(Service, "GetAllAllergensAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AllergenDto>> CreateAllergenAsync(ValmeRex.Services.DTOs.AllergenDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AllergenDto>(Service, "CreateAllergenAsync", new Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteAllergenAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteAllergenAsync", new Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PatientAllergyDto>>> GetPatientAllergiesAsync(System.Guid patientId, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PatientAllergyDto>>(Service, "GetPatientAllergiesAsync", new Dictionary<string, object> { ["patientId"] = patientId }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PatientAllergyDto>>> GetByPatientAsync(System.Guid patientId, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PatientAllergyDto>>(Service, "GetByPatientAsync", new Dictionary<string, object> { ["patientId"] = patientId }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PatientAllergyDto>> AddPatientAllergyAsync(ValmeRex.Services.DTOs.PatientAllergyCreateDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PatientAllergyDto>(Service, "AddPatientAllergyAsync", new Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PatientAllergyDto>> UpdatePatientAllergyAsync(System.Guid id, ValmeRex.Services.DTOs.PatientAllergyCreateDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PatientAllergyDto>(Service, "UpdatePatientAllergyAsync", new Dictionary<string, object> { ["id"] = id, ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PatientAllergyDto>> CreateOrUpdateAsync(ValmeRex.Services.DTOs.PatientAllergyCreateUpdateDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PatientAllergyDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> RemovePatientAllergyAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "RemovePatientAllergyAsync", new Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.DrugInteractionCheckResult>> CheckInteractionsAsync(System.Guid patientId, System.Collections.Generic.List<System.Guid> medicationIds, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.DrugInteractionCheckResult>(Service, "CheckInteractionsAsync", new Dictionary<string, object> { ["patientId"] = patientId, ["medicationIds"] = medicationIds }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.DrugInteractionDto>>> GetAllInteractionsAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.DrugInteractionDto>>(Service, "GetAllInteractionsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.DrugInteractionDto>> CreateInteractionAsync(ValmeRex.Services.DTOs.DrugInteractionDto dto, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.DrugInteractionDto>(Service, "CreateInteractionAsync", new Dictionary<string, object> { ["dto"] = dto }, cancellationToken);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteInteractionAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteInteractionAsync", new Dictionary<string, object> { ["id"] = id }, cancellationToken);
    }

}
