/*
 * Declares asynchronous operations to list, fetch, create, update and delete a patient's
 * conditions. Each one wraps its outcome in an OperationResult and takes an optional cancellation
 * token.
 */
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

public interface IPatientConditionService
{
    Task<OperationResult<IEnumerable<PatientConditionDto>>> GetPatientConditionsAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// The payload type is nullable, so a successful lookup may still carry no condition.
    /// </summary>
    Task<OperationResult<PatientConditionDto?>> GetConditionByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<PatientConditionDto>> CreateConditionAsync(PatientConditionDto dto, CancellationToken ct = default);
    Task<OperationResult<PatientConditionDto>> UpdateConditionAsync(Guid id, PatientConditionDto dto, CancellationToken ct = default);
    /// <summary>
    /// Delete uses the non-generic OperationResult, so it reports only the outcome, with no
    /// payload.
    /// </summary>
    Task<OperationResult> DeleteConditionAsync(Guid id, CancellationToken ct = default);
}
