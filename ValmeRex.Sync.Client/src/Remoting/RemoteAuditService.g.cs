using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Proxy interno — <see cref="IAuditService"/> que executa pelo túnel SignalR.
/// Gerado por <c>ValmeRex.Sync.Client.Generators</c> a partir de <see cref="IAuditService"/>.
/// Não deve ser usado diretamente por consumidores.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAuditService : IAuditService
{
    private const string Service = "AuditService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteAuditService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task LogAsync(System.Nullable<System.Guid> userId, string userName, string action, string entityType, System.Nullable<System.Guid> entityId, string description, string oldValues, string newValues, string ipAddress)
    {
        return _invoker.InvokeVoidAsync(Service, "LogAsync", new Dictionary<string, object?> { ["userId"] = userId, ["userName"] = userName, ["action"] = action, ["entityType"] = entityType, ["entityId"] = entityId, ["description"] = description, ["oldValues"] = oldValues, ["newValues"] = newValues, ["ipAddress"] = ipAddress });
    }

    public Task<System.Collections.Generic.List<ValmeRex.Services.DTOs.AuditLogDto>> GetLogsAsync(ValmeRex.Services.DTOs.AuditFilterDto filter)
    {
        return _invoker.InvokeValueAsync<System.Collections.Generic.List<ValmeRex.Services.DTOs.AuditLogDto>>(Service, "GetLogsAsync", new Dictionary<string, object> { ["filter"] = filter });
    }

    public Task<ValmeRex.Services.DTOs.AuditStatisticsDto> GetStatisticsAsync(System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate)
    {
        return _invoker.InvokeValueAsync<ValmeRex.Services.DTOs.AuditStatisticsDto>(Service, "GetStatisticsAsync", new Dictionary<string, object?> { ["fromDate"] = fromDate, ["toDate"] = toDate });
    }

    public Task<int> GetTotalCountAsync(ValmeRex.Services.DTOs.AuditFilterDto filter)
    {
        return _invoker.InvokeValueAsync<int>(Service, "GetTotalCountAsync", new Dictionary<string, object?> { ["filter"] = filter });
    }

}
