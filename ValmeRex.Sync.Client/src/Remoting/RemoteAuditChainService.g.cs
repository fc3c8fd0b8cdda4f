using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAuditChainService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAuditChainService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAuditChainService : IAuditChainService
{
    private const string Service = "AuditChainService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAuditChainService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AuditChainDto>>> GetAuditChainAsync(string entityType, System.Nullable<System.DateTime> from, System.Nullable<System.DateTime> to, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.AuditChainDto>>(Service, "GetAuditChainAsync", new Dictionary<string, object?> { ["entityType"] = entityType, ["from"] = from, ["to"] = to }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.AuditChainDto>> AppendEntryAsync(ValmeRex.Services.DTOs.AuditChainDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.AuditChainDto>(Service, "AppendEntryAsync", new Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public Task<ValmeRex.Services.OperationResult<bool>> VerifyChainIntegrityAsync(System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<bool>(Service, "VerifyChainIntegrityAsync", RemoteServiceInvoker.NoArguments, ct);
    }

}
