/*
 * Declares lookups, a combined create-or-update, progress recording and deletion for patient
 * health goals. All of them return OperationResult wrappers.
 */
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

public interface IPatientHealthGoalService
{
    Task<OperationResult<IEnumerable<PatientHealthGoalDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PatientHealthGoalDto?>> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Takes a dedicated create/update DTO and returns the saved goal.
    /// </summary>
    Task<OperationResult<PatientHealthGoalDto>> CreateOrUpdateAsync(PatientHealthGoalCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Progress is recorded from its own create DTO, and the call returns a progress DTO rather
    /// than the goal.
    /// </summary>
    Task<OperationResult<HealthGoalProgressDto>> RecordProgressAsync(HealthGoalProgressCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
