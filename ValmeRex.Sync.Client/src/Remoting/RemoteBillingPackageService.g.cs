#nullable enable

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteBillingPackageService : global::ValmeRex.Services.Interfaces.IBillingPackageService
{
    private const string Service = "BillingPackageService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteBillingPackageService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.BillingPackageDto>>> GetAllPackagesAsync(global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.BillingPackageDto>>(Service, "GetAllPackagesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.BillingPackageDto>>> GetActivePackagesAsync(global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.BillingPackageDto>>(Service, "GetActivePackagesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.BillingPackageDto>> GetPackageByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.BillingPackageDto>(Service, "GetPackageByIdAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    }, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.BillingPackageDto>> CreatePackageAsync(global::ValmeRex.Services.DTOs.BillingPackageCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.BillingPackageDto>(Service, "CreatePackageAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
    }, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.BillingPackageDto>> UpdatePackageAsync(global::ValmeRex.Services.DTOs.BillingPackageCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.BillingPackageDto>(Service, "UpdatePackageAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
    }, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult> DeletePackageAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeletePackageAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    }, cancellationToken);
}
