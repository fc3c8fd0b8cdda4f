/*
 * Declares refill requests with approval and denial, and refill rules with listing and
 * create-or-update. It is marked with RemoteService(RemoteAccess.Clinical).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IPrescriptionRefillService
{
    Task<OperationResult<IEnumerable<PrescriptionRefillDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// Lists the refills for a single prescription.
    /// </summary>
    Task<OperationResult<IEnumerable<PrescriptionRefillDto>>> GetByPrescriptionAsync(Guid prescriptionId, CancellationToken ct = default);
    Task<OperationResult<PrescriptionRefillDto?>> RequestRefillAsync(PrescriptionRefillCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Approval takes only the refill id.
    /// </summary>
    Task<OperationResult> ApproveRefillAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Denial takes the refill id and an optional reason.
    /// </summary>
    Task<OperationResult> DenyRefillAsync(Guid id, string? reason, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<RefillRuleDto>>> GetRefillRulesAsync(CancellationToken ct = default);
    /// <summary>
    /// Refill rules share one DTO type for create and update.
    /// </summary>
    Task<OperationResult<RefillRuleDto?>> CreateOrUpdateRefillRuleAsync(RefillRuleCreateUpdateDto dto, CancellationToken ct = default);
}
