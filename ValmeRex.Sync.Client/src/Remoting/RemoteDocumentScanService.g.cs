using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDocumentScanService : IDocumentScanService
{
    private const string Service = "DocumentScanService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDocumentScanService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ScannedDocumentDto>>> GetByPatientAsync(global::System.Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ScannedDocumentDto>>(Service, "GetByPatientAsync", new Dictionary<string, object?>
        {
            ["patientId"] = patientId,
        }, ct);
    }

    public Task<OperationResult<ScannedDocumentDto>> GetByIdAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ScannedDocumentDto>(Service, "GetByIdAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }

    public Task<OperationResult<ScannedDocumentDto>> CreateAsync(ScannedDocumentCreateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ScannedDocumentDto>(Service, "CreateAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult> DeleteAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }
}
