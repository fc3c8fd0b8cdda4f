#nullable enable

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteBarcodeService : global::ValmeRex.Services.Interfaces.IBarcodeService
{
    private const string Service = "BarcodeService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteBarcodeService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.BarcodeLookupResultDto>> LookupAsync(string barcodeValue, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.BarcodeLookupResultDto>(Service, "LookupAsync", new Dictionary<string, object?>
    {
        ["barcodeValue"] = barcodeValue,
    }, ct);

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.BarcodeRegistrationDto>> RegisterAsync(global::ValmeRex.Services.DTOs.BarcodeRegistrationCreateDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.BarcodeRegistrationDto>(Service, "RegisterAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
    }, ct);

    public Task<global::ValmeRex.Services.OperationResult> DeactivateAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync(Service, "DeactivateAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    }, ct);

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.BarcodeRegistrationDto>>> GetByEntityAsync(string entityType, global::System.Guid entityId, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.BarcodeRegistrationDto>>(Service, "GetByEntityAsync", new Dictionary<string, object?>
    {
        ["entityType"] = entityType,
        ["entityId"] = entityId,
    }, ct);
}
