/*
 * Declares a Billing-tagged remote contract for purchase orders. ApproveAsync records who approved
 * as a plain string, and ReceiveOrderAsync takes only the order id. Both return an OperationResult
 * with no payload, so callers re-read the order with GetByIdAsync to see its new state.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IPurchaseOrderService
{
    Task<OperationResult<IEnumerable<PurchaseOrderDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<PurchaseOrderDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<PurchaseOrderDto>> CreateOrUpdateAsync(PurchaseOrderCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> ApproveAsync(Guid id, string approvedBy, CancellationToken ct = default);
    Task<OperationResult> ReceiveOrderAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
