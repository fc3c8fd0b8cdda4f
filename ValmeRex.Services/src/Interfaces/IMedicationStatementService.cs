/*
 * Contract for a patient's medication statements, marked for Clinical remote access: list by
 * patient id, fetch, create, update and delete. Update takes the statement id alongside the full
 * DTO, and every call returns an OperationResult.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Clinical)]
public interface IMedicationStatementService
{
    Task<OperationResult<IEnumerable<MedicationStatementDto>>> GetPatientStatementsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<MedicationStatementDto>> GetStatementByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<MedicationStatementDto>> CreateStatementAsync(MedicationStatementDto dto, CancellationToken ct = default);
    Task<OperationResult<MedicationStatementDto>> UpdateStatementAsync(Guid id, MedicationStatementDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteStatementAsync(Guid id, CancellationToken ct = default);
}
