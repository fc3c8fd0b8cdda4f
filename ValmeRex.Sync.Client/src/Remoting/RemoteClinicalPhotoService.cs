using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicalPhotoService : ValmeRexalPhotoService
{
    private const string Service = "ClinicalPhotoService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicalPhotoService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClinicalPhotoDto>>> GetPatientPhotosAsync(Guid patientId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalPhotoDto>>(Service, "GetPatientPhotosAsync", new Dictionary<string, object?> { [nameof(patientId)] = patientId }, cancellationToken);
    }

    public Task<OperationResult<ClinicalPhotoDto>> UploadPhotoAsync(ClinicalPhotoDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalPhotoDto>(Service, "UploadPhotoAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, cancellationToken);
    }

    public Task<OperationResult<byte[]>> GetPhotoDataAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<byte[]>(Service, "GetPhotoDataAsync", new Dictionary<string, object?> { [nameof(id)] = id }, cancellationToken);
    }

    public Task<OperationResult> SaveAnnotationsAsync(Guid id, string annotations, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "SaveAnnotationsAsync", new Dictionary<string, object?> { [nameof(id)] = id, [nameof(annotations)] = annotations }, cancellationToken);
    }

    public Task<OperationResult> DeletePhotoAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeletePhotoAsync", new Dictionary<string, object?> { [nameof(id)] = id }, cancellationToken);
    }
}
