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
internal sealed class RemoteConsentService : IConsentService
{
    private const string Service = "ConsentService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteConsentService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }
    public Task<OperationResult<IEnumerable<ConsentFormDto>>> GetPatientConsentsAsync(Guid patientId, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ConsentFormDto>>(Service, "GetPatientConsentsAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<IEnumerable<ConsentFormDto>>> GetConsentsByPatientAsync(Guid patientId, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ConsentFormDto>>(Service, "GetConsentsByPatientAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<ConsentFormDto>> GetConsentByIdAsync(Guid id, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ConsentFormDto>(Service, "GetConsentByIdAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<ConsentFormDto>> CreateConsentAsync(ConsentFormCreateDto dto, Guid? capturedByUserId, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ConsentFormDto>(Service, "CreateConsentAsync", new Dictionary<string, object?> { ["dto"] = dto, ["capturedByUserId"] = capturedByUserId }, cancellationToken);
    public Task<OperationResult<ConsentFormDto>> RevokeConsentAsync(Guid id, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ConsentFormDto>(Service, "RevokeConsentAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult> DeleteConsentAsync(Guid id, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteConsentAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<IEnumerable<ConsentTemplateDto>>> GetTemplatesAsync(System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ConsentTemplateDto>>(Service, "GetTemplatesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<ConsentTemplateDto>> CreateTemplateAsync(ConsentTemplateDto dto, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ConsentTemplateDto>(Service, "CreateTemplateAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult<ConsentTemplateDto>> UpdateTemplateAsync(ConsentTemplateDto dto, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ConsentTemplateDto>(Service, "UpdateTemplateAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteTemplateAsync(Guid id, System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteTemplateAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<int>> AddDentalTemplatesAsync(System.Threading.CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<int>(Service, "AddDentalTemplatesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
}
