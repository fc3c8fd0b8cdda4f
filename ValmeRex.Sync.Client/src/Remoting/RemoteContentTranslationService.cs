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
internal sealed class RemoteContentTranslationService : IContentTranslationService
{
    private const string Service = "ContentTranslationService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteContentTranslationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }
    public Task<OperationResult<IEnumerable<ContentTranslationDto>>> GetTranslationsAsync(string entityType, string languageCode, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ContentTranslationDto>>(Service, "GetTranslationsAsync", new Dictionary<string, object?> { ["entityType"] = entityType, ["languageCode"] = languageCode }, ct);
    public Task<OperationResult<ContentTranslationDto>> GetTranslationAsync(string entityType, Guid entityId, string fieldName, string languageCode, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<ContentTranslationDto>(Service, "GetTranslationAsync", new Dictionary<string, object?> { ["entityType"] = entityType, ["entityId"] = entityId, ["fieldName"] = fieldName, ["languageCode"] = languageCode }, ct);
    public Task<OperationResult<ContentTranslationDto>> UpsertTranslationAsync(ContentTranslationDto dto, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<ContentTranslationDto>(Service, "UpsertTranslationAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteTranslationAsync(Guid id, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteTranslationAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
}
