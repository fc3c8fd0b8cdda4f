using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAdverseEventService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAdverseEventService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAdverseEventService : IAdverseEventService
{
    private const string Service = "AdverseEventService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAdverseEventService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AdverseEventDto>>> GetPatientAdverseEventsAsync(System.Guid patientId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AdverseEventDto>>(Service, "GetPatientAdverseEventsAsync", new Dictionary<string, object> { ["patientId"] = patientId }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AdverseEventDto>> GetAdverseEventByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AdverseEventDto>(Service, "GetAdverseEventByIdAsync", new Dictionary<string, object> { ["id"] = id }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AdverseEventDto>> CreateAdverseEventAsync(ValmeRex.Services.DTOs.AdverseEventDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AdverseEventDto>(Service, "CreateAdverseEventAsync", new Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AdverseEventDto>> UpdateAdverseEventAsync(System.Guid id, ValmeRex.Services.DTOs.AdverseEventDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AdverseEventDto>(Service, "UpdateAdverseEventAsync", new Dictionary<string, object> { ["id"] = id, ["dto"] = dto }, ct);
    }

    public Task<ValmeRex.Services.OperationResult> DeleteAdverseEventAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAdverseEventAsync", new Dictionary<string, object> { ["id"] = id }, ct);
    }

}
