using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAiDiagnosisService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAiDiagnosisService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAiDiagnosisService : IAiDiagnosisService
{
    private const string Service = "AiDiagnosisService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAiDiagnosisService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AiDiagnosisSuggestionDto>>> GetSuggestionsAsync(ValmeRex.Services.DTOs.AiDiagnosisRequestDto request, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AiDiagnosisSuggestionDto>>(Service, "GetSuggestionsAsync", new Dictionary<string, object> { ["request"] = request }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AiDiagnosisSuggestionDto>>> GetHistoryAsync(System.Guid patientId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AiDiagnosisSuggestionDto>>(Service, "GetHistoryAsync", new Dictionary<string, object> { ["patientId"] = patientId }, ct);
    }

    public Task<ValmeRex.Services.OperationResult> AcceptSuggestionAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "AcceptSuggestionAsync", new Dictionary<string, object> { ["id"] = id }, ct);
    }

}
