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
internal sealed class RemoteFeeScheduleService : IFeeScheduleService
{
    private const string Service = "FeeScheduleService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteFeeScheduleService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<FeeScheduleDto>>> GetSchedulesAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<FeeScheduleDto>>(Service, nameof(IFeeScheduleService.GetSchedulesAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<FeeScheduleDto>> GetScheduleByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<FeeScheduleDto>(Service, nameof(IFeeScheduleService.GetScheduleByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<FeeScheduleDto>> CreateScheduleAsync(FeeScheduleDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FeeScheduleDto>(Service, nameof(IFeeScheduleService.CreateScheduleAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<FeeScheduleDto>> UpdateScheduleAsync(Guid id, FeeScheduleDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FeeScheduleDto>(Service, nameof(IFeeScheduleService.UpdateScheduleAsync), new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteScheduleAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IFeeScheduleService.DeleteScheduleAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<IEnumerable<FeeScheduleItemDto>>> GetScheduleItemsAsync(Guid feeScheduleId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<FeeScheduleItemDto>>(Service, nameof(IFeeScheduleService.GetScheduleItemsAsync), new Dictionary<string, object?> { ["feeScheduleId"] = feeScheduleId }, ct);
    public Task<OperationResult<FeeScheduleItemDto>> CreateItemAsync(FeeScheduleItemDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FeeScheduleItemDto>(Service, nameof(IFeeScheduleService.CreateItemAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<FeeScheduleItemDto>> UpdateItemAsync(Guid id, FeeScheduleItemDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FeeScheduleItemDto>(Service, nameof(IFeeScheduleService.UpdateItemAsync), new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteItemAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IFeeScheduleService.DeleteItemAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
