/*
 * Declares a Billing-tagged remote contract for purchase requisitions and the decision made on
 * them. Requisitions get full create, read, update and delete calls. ApproveOrRejectAsync takes a
 * PurchaseApprovalDto and returns the recorded approval rather than the requisition.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Service for purchase requests and approval workflow
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IPurchaseApprovalService
{
    Task<OperationResult<IEnumerable<PurchaseRequisitionDto>>> GetRequisitionsAsync(CancellationToken ct = default);
    Task<OperationResult<PurchaseRequisitionDto>> GetRequisitionByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<PurchaseRequisitionDto>> CreateRequisitionAsync(PurchaseRequisitionDto dto, CancellationToken ct = default);
    Task<OperationResult<PurchaseRequisitionDto>> UpdateRequisitionAsync(Guid id, PurchaseRequisitionDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteRequisitionAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// One call carries both outcomes, so the DTO itself must tell approval from rejection.
    /// </summary>
    Task<OperationResult<PurchaseApprovalDto>> ApproveOrRejectAsync(PurchaseApprovalDto dto, CancellationToken ct = default);
}
