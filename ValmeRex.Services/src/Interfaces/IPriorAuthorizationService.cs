/*
 * Declares prior authorization operations: listing for a patient or listing all, fetching by id,
 * create-or-update and deletion. It is marked with RemoteService(RemoteAccess.Billing).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IPriorAuthorizationService
{
    Task<OperationResult<IEnumerable<PriorAuthorizationDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// Lists all prior authorizations, with no patient filter.
    /// </summary>
    Task<OperationResult<IEnumerable<PriorAuthorizationDto>>> GetAllAsync(CancellationToken ct = default);
    Task<OperationResult<PriorAuthorizationDto?>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// One DTO type covers create and update, and the returned payload is nullable.
    /// </summary>
    Task<OperationResult<PriorAuthorizationDto?>> CreateOrUpdateAsync(PriorAuthCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
