/*
 * Manages purchase requisitions and the approval decisions recorded against them, returning DTOs
 * wrapped in OperationResult. Reads eager-load the requesting employee and each approval's
 * approver so the mappers can fill in names. A new requisition always starts in PendingApproval.
 * ApproveOrRejectAsync is the only path that changes status from a decision: it first stores a
 * PurchaseApproval and then sets the parent requisition's status from that decision. Every public
 * method catches all exceptions and turns them into a Failure carrying the exception message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations
{
    public class PurchaseApprovalService : IPurchaseApprovalService
    {
        private readonly IRepository<PurchaseRequisition> _reqRepo;
        private readonly IRepository<PurchaseApproval> _approvalRepo;

        /// <summary>Initializes a new instance of <see cref="PurchaseApprovalService"/>.</summary>
        public PurchaseApprovalService(
            IRepository<PurchaseRequisition> reqRepo,
            IRepository<PurchaseApproval> approvalRepo)
        {
            _reqRepo      = reqRepo;
            _approvalRepo = approvalRepo;
        }

        /// <inheritdoc />
        public async Task<OperationResult<IEnumerable<PurchaseRequisitionDto>>> GetRequisitionsAsync(CancellationToken ct = default)
        {
            try
            {
                // Include followed by ThenInclude loads each requisition's approvals along with
                // their approver employees, which MapApprovalToDto needs for ApproverName. The
                // list is ordered newest RequestedDate first.
                var items = await _reqRepo.Query()
                    .Include(e => e.RequestedByEmployee).Include(e => e.Approvals).ThenInclude(a => a.ApproverEmployee)
                    .OrderByDescending(e => e.RequestedDate).ToListAsync(ct);
                return OperationResult<IEnumerable<PurchaseRequisitionDto>>.Success(items.Select(MapReqToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<PurchaseRequisitionDto>>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<PurchaseRequisitionDto>> GetRequisitionByIdAsync(Guid id, CancellationToken ct = default)
        {
            try
            {
                // Queries with the same Includes instead of calling GetByIdAsync, so the single
                // result has its requester and approvals loaded for mapping.
                var e = await _reqRepo.Query()
                    .Include(x => x.RequestedByEmployee).Include(x => x.Approvals).ThenInclude(a => a.ApproverEmployee)
                    .FirstOrDefaultAsync(x => x.Id == id, ct);
                if (e == null) { var nr = new OperationResult<PurchaseRequisitionDto>(); nr.AddNotFoundError("PurchaseRequisition"); return nr; }
                return OperationResult<PurchaseRequisitionDto>.Success(MapReqToDto(e));
            }
            catch (Exception ex) { return OperationResult<PurchaseRequisitionDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<PurchaseRequisitionDto>> CreateRequisitionAsync(PurchaseRequisitionDto dto, CancellationToken ct = default)
        {
            try
            {
                // Status is always set to PendingApproval, whatever dto.Status holds. A null
                // RequestedDate defaults to the current UTC time, and dto.Id is ignored.
                var entity = new PurchaseRequisition
                {
                    RequestedByEmployeeId = dto.RequestedByEmployeeId,
                    RequisitionNumber = dto.RequisitionNumber,
                    Status = PurchaseRequisitionStatus.PendingApproval,
                    Department = dto.Department, Justification = dto.Justification,
                    EstimatedTotal = dto.EstimatedTotal,
                    RequestedDate = dto.RequestedDate ?? DateTime.UtcNow,
                    RequiredByDate = dto.RequiredByDate, Notes = dto.Notes
                };
                var created = await _reqRepo.AddAsync(entity, ct);
                return OperationResult<PurchaseRequisitionDto>.Success(MapReqToDto(created));
            }
            catch (Exception ex) { return OperationResult<PurchaseRequisitionDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<PurchaseRequisitionDto>> UpdateRequisitionAsync(Guid id, PurchaseRequisitionDto dto, CancellationToken ct = default)
        {
            try
            {
                var entity = await _reqRepo.GetByIdAsync(id, ct);
                if (entity == null) { var nr = new OperationResult<PurchaseRequisitionDto>(); nr.AddNotFoundError("PurchaseRequisition"); return nr; }
                // Only Department, Justification, EstimatedTotal, RequiredByDate, Status and Notes
                // are overwritten. RequestedByEmployeeId, RequisitionNumber and RequestedDate keep
                // their stored values. Unlike create, Status is taken straight from the DTO here.
                entity.Department = dto.Department; entity.Justification = dto.Justification;
                entity.EstimatedTotal = dto.EstimatedTotal; entity.RequiredByDate = dto.RequiredByDate;
                entity.Status = dto.Status; entity.Notes = dto.Notes; entity.ModifiedAt = DateTime.UtcNow;
                await _reqRepo.UpdateAsync(entity, ct);
                // The entity came from GetByIdAsync without explicit Includes, so RequestedByName
                // and Approvals reflect only what that call loaded. A null Approvals collection
                // maps to an empty list.
                return OperationResult<PurchaseRequisitionDto>.Success(MapReqToDto(entity));
            }
            catch (Exception ex) { return OperationResult<PurchaseRequisitionDto>.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult> DeleteRequisitionAsync(Guid id, CancellationToken ct = default)
        {
            // The id goes straight to the repository with no check that the requisition exists.
            try { await _reqRepo.DeleteAsync(id, ct); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <inheritdoc />
        public async Task<OperationResult<PurchaseApprovalDto>> ApproveOrRejectAsync(PurchaseApprovalDto dto, CancellationToken ct = default)
        {
            try
            {
                // DecisionDate is always the current UTC time on the server, and any DecisionDate
                // in the DTO is ignored.
                var approval = new PurchaseApproval
                {
                    PurchaseRequisitionId = dto.PurchaseRequisitionId,
                    ApproverEmployeeId = dto.ApproverEmployeeId,
                    Decision = dto.Decision, Comments = dto.Comments,
                    DecisionDate = DateTime.UtcNow, ApprovalOrder = dto.ApprovalOrder
                };
                // The approval is added before the requisition is looked up, so it is stored even
                // if the requisition id matches nothing.
                var created = await _approvalRepo.AddAsync(approval, ct);

                // update parent requisition status based on decision
                var req = await _reqRepo.GetByIdAsync(dto.PurchaseRequisitionId, ct);
                // When no requisition is found, the status update is skipped and the method still
                // returns Success with the new approval.
                if (req != null)
                {
                    // Any decision other than Approved maps to Rejected. A decision of Approved
                    // sets the status to Approved, and every other enum value sets it to Rejected.
                    // The latest decision overwrites the earlier status, whatever ApprovalOrder
                    // says.
                    req.Status = dto.Decision == PurchaseApprovalDecision.Approved
                        ? PurchaseRequisitionStatus.Approved : PurchaseRequisitionStatus.Rejected;
                    req.ModifiedAt = DateTime.UtcNow;
                    await _reqRepo.UpdateAsync(req, ct);
                }

                return OperationResult<PurchaseApprovalDto>.Success(MapApprovalToDto(created));
            }
            catch (Exception ex) { return OperationResult<PurchaseApprovalDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Nested approvals are mapped with MapApprovalToDto. When Approvals is null the DTO gets
        /// an empty list instead of null, so callers can enumerate it without a null check.
        /// </summary>
        private static PurchaseRequisitionDto MapReqToDto(PurchaseRequisition e)
        {
            return new PurchaseRequisitionDto
            {
                Id = e.Id, RequestedByEmployeeId = e.RequestedByEmployeeId, RequestedByName = e.RequestedByEmployee?.Name,
                RequisitionNumber = e.RequisitionNumber, Status = e.Status, Department = e.Department,
                Justification = e.Justification, EstimatedTotal = e.EstimatedTotal,
                RequestedDate = e.RequestedDate, RequiredByDate = e.RequiredByDate, Notes = e.Notes,
                Approvals = e.Approvals?.Select(MapApprovalToDto).ToList() ?? new List<PurchaseApprovalDto>()
            };
        }

        /// <summary>
        /// ApproverName is null unless the approver employee navigation was loaded, as with the
        /// newly created approval returned by ApproveOrRejectAsync.
        /// </summary>
        private static PurchaseApprovalDto MapApprovalToDto(PurchaseApproval e)
        {
            return new PurchaseApprovalDto
            {
                Id = e.Id, PurchaseRequisitionId = e.PurchaseRequisitionId,
                ApproverEmployeeId = e.ApproverEmployeeId, ApproverName = e.ApproverEmployee?.Name,
                Decision = e.Decision, Comments = e.Comments,
                DecisionDate = e.DecisionDate, ApprovalOrder = e.ApprovalOrder
            };
        }
    }
}
