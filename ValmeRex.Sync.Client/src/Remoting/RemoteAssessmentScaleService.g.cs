using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAssessmentScaleService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAssessmentScaleService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAssessmentScaleService : IAssessmentScaleService
{
    private const string Service = "AssessmentScaleService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAssessmentScaleService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>>> GetScaleDefinitionsAsync(string category, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>>(Service, "GetScaleDefinitionsAsync", new Dictionary<string, object?> { ["category"] = category }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>> GetScaleDefinitionByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>(Service, "GetScaleDefinitionByIdAsync", new Dictionary<string, object> { ["id"] = id }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>> CreateScaleDefinitionAsync(ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>(Service, "CreateScaleDefinitionAsync", new Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>> UpdateScaleDefinitionAsync(ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AssessmentScaleDefinitionDto>(Service, "UpdateScaleDefinitionAsync", new Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteScaleDefinitionAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteScaleDefinitionAsync", new Dictionary<string, object> { ["id"] = id }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AssessmentResultDto>>> GetResultsByPatientAsync(System.Guid patientId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AssessmentResultDto>>(Service, "GetResultsByPatientAsync", new Dictionary<string, object> { ["patientId"] = patientId }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AssessmentResultDto>>> GetResultsByScaleAsync(System.Guid scaleId, System.Guid patientId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AssessmentResultDto>>(Service, "GetResultsByScaleAsync", new Dictionary<string, object> { ["scaleId"] = scaleId, ["patientId"] = patientId }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AssessmentResultDto>> CreateResultAsync(ValmeRex.Services.DTOs.AssessmentResultCreateDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AssessmentResultDto>(Service, "CreateResultAsync", new Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteResultAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteResultAsync", new Dictionary<string, object> { ["id"] = id }, ct);
    }

}
