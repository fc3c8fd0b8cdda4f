namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteExportService : IExportService
{
    private const string Service = "ExportService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteExportService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<ExportResultDto> ExportPatientsAsync(ExportRequestDto request) =>
        _invoker.InvokeValueAsync<ExportResultDto>(Service, nameof(IExportService.ExportPatientsAsync), new Dictionary<string, object?> { ["request"] = request });
    public Task<ExportResultDto> ExportBookingsAsync(ExportRequestDto request) =>
        _invoker.InvokeValueAsync<ExportResultDto>(Service, nameof(IExportService.ExportBookingsAsync), new Dictionary<string, object?> { ["request"] = request });
    public Task<ExportResultDto> ExportExaminationsAsync(ExportRequestDto request) =>
        _invoker.InvokeValueAsync<ExportResultDto>(Service, nameof(IExportService.ExportExaminationsAsync), new Dictionary<string, object?> { ["request"] = request });
    public Task<ExportResultDto> ExportBillingAsync(ExportRequestDto request) =>
        _invoker.InvokeValueAsync<ExportResultDto>(Service, nameof(IExportService.ExportBillingAsync), new Dictionary<string, object?> { ["request"] = request });
    public Task<ExportResultDto> ExportInventoryAsync(ExportRequestDto request) =>
        _invoker.InvokeValueAsync<ExportResultDto>(Service, nameof(IExportService.ExportInventoryAsync), new Dictionary<string, object?> { ["request"] = request });
    public Task<List<string>> GetAvailableColumnsAsync(string entityType) =>
        _invoker.InvokeValueAsync<List<string>>(Service, nameof(IExportService.GetAvailableColumnsAsync), new Dictionary<string, object?> { ["entityType"] = entityType });
}
