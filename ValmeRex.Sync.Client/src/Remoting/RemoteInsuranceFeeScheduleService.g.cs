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
internal sealed class RemoteInsuranceFeeScheduleService : IInsuranceFeeScheduleService
{
    private const string Service = "InsuranceFeeScheduleService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteInsuranceFeeScheduleService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<InsuranceFeeScheduleDto>>> GetByProviderAsync(Guid insuranceProviderId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<InsuranceFeeScheduleDto>>(Service, nameof(IInsuranceFeeScheduleService.GetByProviderAsync), new Dictionary<string, object?> { ["insuranceProviderId"] = insuranceProviderId }, ct);
    public Task<OperationResult<InsuranceFeeScheduleDto>> GetByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<InsuranceFeeScheduleDto>(Service, nameof(IInsuranceFeeScheduleService.GetByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<InsuranceFeeScheduleDto>> CreateOrUpdateAsync(InsuranceFeeScheduleCreateUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<InsuranceFeeScheduleDto>(Service, nameof(IInsuranceFeeScheduleService.CreateOrUpdateAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<FeeScheduleItemDto>> AddItemAsync(FeeScheduleItemCreateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FeeScheduleItemDto>(Service, nameof(IInsuranceFeeScheduleService.AddItemAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> RemoveItemAsync(Guid itemId, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IInsuranceFeeScheduleService.RemoveItemAsync), new Dictionary<string, object?> { ["itemId"] = itemId }, ct);
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IInsuranceFeeScheduleService.DeleteAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
