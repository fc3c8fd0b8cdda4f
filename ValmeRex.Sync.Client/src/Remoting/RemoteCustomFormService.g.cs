using System.CodeDom.Compiler;
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Remote implementation of the <see cref="ICustomFormService"/> contract. Each method passes its arguments by name to <see cref="RemoteServiceInvoker"/> and returns the typed result.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteCustomFormService : ICustomFormService
{
    private const string Service = "CustomFormService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteCustomFormService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<CustomFormDto>>> GetFormsAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<CustomFormDto>>(Service, "GetFormsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<CustomFormDto>> GetFormByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<CustomFormDto>(Service, "GetFormByIdAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<CustomFormDto>> CreateFormAsync(CustomFormCreateDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<CustomFormDto>(Service, "CreateFormAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<CustomFormDto>> UpdateFormAsync(Guid id, CustomFormCreateDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<CustomFormDto>(Service, "UpdateFormAsync", new Dictionary<string, object?>()
        {
            ["id"] = id,
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteFormAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteFormAsync", new Dictionary<string, object?>()
        {
            ["id"] = id
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<FormFieldDto>> AddFieldAsync(FormFieldDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<FormFieldDto>(Service, "AddFieldAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<FormFieldDto>> UpdateFieldAsync(FormFieldDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<FormFieldDto>(Service, "UpdateFieldAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteFieldAsync(Guid fieldId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteFieldAsync", new Dictionary<string, object?>()
        {
            ["fieldId"] = fieldId
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<IEnumerable<FormSubmissionDto>>> GetSubmissionsAsync(Guid formId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<FormSubmissionDto>>(Service, "GetSubmissionsAsync", new Dictionary<string, object?>()
        {
            ["formId"] = formId
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<FormSubmissionDto>> GetSubmissionByIdAsync(Guid submissionId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<FormSubmissionDto>(Service, "GetSubmissionByIdAsync", new Dictionary<string, object?>()
        {
            ["submissionId"] = submissionId
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult<FormSubmissionDto>> SubmitFormAsync(FormSubmissionCreateDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<FormSubmissionDto>(Service, "SubmitFormAsync", new Dictionary<string, object?>()
        {
            ["dto"] = dto
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<OperationResult> DeleteSubmissionAsync(Guid submissionId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteSubmissionAsync", new Dictionary<string, object?>()
        {
            ["submissionId"] = submissionId
        }, cancellationToken);
    }
}
