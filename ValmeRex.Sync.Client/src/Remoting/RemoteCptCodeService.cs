#nullable disable

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteCptCodeService : ICptCodeService
{
    private const string Service = "CptCodeService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteCptCodeService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }
    public Task<OperationResult<IEnumerable<CptCodeDto>>> SearchCodesAsync(string searchTerm, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<CptCodeDto>>(Service, "SearchCodesAsync", new Dictionary<string, object?> { ["searchTerm"] = searchTerm }, cancellationToken);
    public Task<OperationResult<CptCodeDto>> CreateCodeAsync(CptCodeDto dto, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<CptCodeDto>(Service, "CreateCodeAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult<CptCodeDto>> UpdateCodeAsync(Guid id, CptCodeDto dto, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<CptCodeDto>(Service, "UpdateCodeAsync", new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteCodeAsync(Guid id, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteCodeAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
}
