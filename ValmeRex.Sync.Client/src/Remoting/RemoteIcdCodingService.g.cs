namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteIcdCodingService : IIcdCodingService
{
    private const string Service = "IcdCodingService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteIcdCodingService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<IcdCodeDto>>> SearchCodesAsync(string searchTerm, string? version, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<IcdCodeDto>>(Service, nameof(IIcdCodingService.SearchCodesAsync), new Dictionary<string, object?> { ["searchTerm"] = searchTerm, ["version"] = version }, cancellationToken);
    public Task<OperationResult<IcdCodeDto>> CreateCodeAsync(IcdCodeDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IcdCodeDto>(Service, nameof(IIcdCodingService.CreateCodeAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteCodeAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, nameof(IIcdCodingService.DeleteCodeAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<IEnumerable<ExaminationIcdCodeDto>>> GetExaminationCodesAsync(Guid examinationId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ExaminationIcdCodeDto>>(Service, nameof(IIcdCodingService.GetExaminationCodesAsync), new Dictionary<string, object?> { ["examinationId"] = examinationId }, cancellationToken);
    public Task<OperationResult<ExaminationIcdCodeDto>> AddExaminationCodeAsync(ExaminationIcdCodeDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ExaminationIcdCodeDto>(Service, nameof(IIcdCodingService.AddExaminationCodeAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> RemoveExaminationCodeAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, nameof(IIcdCodingService.RemoveExaminationCodeAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
}
