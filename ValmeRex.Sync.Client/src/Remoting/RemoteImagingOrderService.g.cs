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
internal sealed class RemoteImagingOrderService : IImagingOrderService
{
    private const string Service = "ImagingOrderService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteImagingOrderService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ImagingOrderDto>>> GetOrdersByPatientAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ImagingOrderDto>>(Service, nameof(IImagingOrderService.GetOrdersByPatientAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    public Task<OperationResult<IEnumerable<ImagingOrderDto>>> GetPendingOrdersAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ImagingOrderDto>>(Service, nameof(IImagingOrderService.GetPendingOrdersAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<ImagingOrderDto>> GetOrderByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ImagingOrderDto>(Service, nameof(IImagingOrderService.GetOrderByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<ImagingOrderDto>> CreateOrderAsync(ImagingOrderCreateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ImagingOrderDto>(Service, nameof(IImagingOrderService.CreateOrderAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<ImagingOrderDto>> UpdateOrderStatusAsync(Guid id, ImagingOrderStatus status, CancellationToken ct) =>
        _invoker.InvokeAsync<ImagingOrderDto>(Service, nameof(IImagingOrderService.UpdateOrderStatusAsync), new Dictionary<string, object?> { ["id"] = id, ["status"] = status }, ct);
    public Task<OperationResult<ImagingOrderDto>> ReportResultAsync(ImagingResultUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ImagingOrderDto>(Service, nameof(IImagingOrderService.ReportResultAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteOrderAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IImagingOrderService.DeleteOrderAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<string>> GenerateOrderNumberAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<string>(Service, nameof(IImagingOrderService.GenerateOrderNumberAsync), RemoteServiceInvoker.NoArguments, ct);
}
