/*
 * Contract for order sets, marked for Clinical remote access. It offers list, fetch, create,
 * update and delete, plus an execute call that takes an OrderSetExecutionDto and returns one of
 * the same type.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Clinical)]
public interface IOrderSetService
{
    Task<OperationResult<IEnumerable<OrderSetDto>>> GetOrderSetsAsync(CancellationToken ct = default);
    Task<OperationResult<OrderSetDto>> GetOrderSetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<OrderSetDto>> CreateOrderSetAsync(OrderSetDto dto, CancellationToken ct = default);
    Task<OperationResult<OrderSetDto>> UpdateOrderSetAsync(Guid id, OrderSetDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteOrderSetAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<OrderSetExecutionDto>> ExecuteOrderSetAsync(OrderSetExecutionDto dto, CancellationToken ct = default);
}
