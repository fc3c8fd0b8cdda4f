using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDocumentService : IDocumentService
{
    private const string Service = "DocumentService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDocumentService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<List<PatientDocumentDto>> GetPatientDocumentsAsync(global::System.Guid patientId)
    {
        return _invoker.InvokeValueAsync<List<PatientDocumentDto>>(Service, "GetPatientDocumentsAsync", new Dictionary<string, object?>
        {
            ["patientId"] = patientId,
        }, CancellationToken.None);
    }

    public Task<PatientDocumentDto> GetDocumentByIdAsync(global::System.Guid id)
    {
        return _invoker.InvokeValueAsync<PatientDocumentDto>(Service, "GetDocumentByIdAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, CancellationToken.None);
    }

    public Task<byte[]> GetDocumentDataAsync(global::System.Guid id)
    {
        return _invoker.InvokeValueAsync<byte[]>(Service, "GetDocumentDataAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, CancellationToken.None);
    }

    public Task<PatientDocumentDto> UploadDocumentAsync(DocumentUploadDto dto)
    {
        return _invoker.InvokeValueAsync<PatientDocumentDto>(Service, "UploadDocumentAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, CancellationToken.None);
    }

    public Task<PatientDocumentDto> UpdateDocumentAsync(global::System.Guid id, string description, string tags)
    {
        return _invoker.InvokeValueAsync<PatientDocumentDto>(Service, "UpdateDocumentAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
            ["description"] = description,
            ["tags"] = tags,
        }, CancellationToken.None);
    }

    public Task<bool> DeleteDocumentAsync(global::System.Guid id)
    {
        return _invoker.InvokeValueAsync<bool>(Service, "DeleteDocumentAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, CancellationToken.None);
    }

    public Task<List<PatientDocumentDto>> SearchDocumentsAsync(string searchTerm, string category)
    {
        return _invoker.InvokeValueAsync<List<PatientDocumentDto>>(Service, "SearchDocumentsAsync", new Dictionary<string, object?>
        {
            ["searchTerm"] = searchTerm,
            ["category"] = category,
        }, CancellationToken.None);
    }

    public Task<List<string>> GetDocumentCategoriesAsync()
    {
        return _invoker.InvokeValueAsync<List<string>>(Service, "GetDocumentCategoriesAsync", RemoteServiceInvoker.NoArguments, CancellationToken.None);
    }
}
