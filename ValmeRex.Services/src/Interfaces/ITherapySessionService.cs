/*
 * Remote contract at the Clinical access level for a patient's therapy records. It covers
 * sessions, which can be read by patient, by date range or by id, and created, updated or deleted.
 * It also covers the patient's therapy goals, which have their own create, status-change and
 * delete calls. Every call returns an OperationResult and takes an optional cancellation token.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ITherapySessionService
{
    Task<OperationResult<IEnumerable<TherapySessionDto>>> GetSessionsByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<TherapySessionDto>>> GetSessionsByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct = default);
    Task<OperationResult<TherapySessionDto>> GetSessionByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<TherapySessionDto>> CreateSessionAsync(TherapySessionCreateUpdateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Update takes the same create/update DTO as creation and has no separate id argument, unlike
    /// DeleteSessionAsync.
    /// </summary>
    Task<OperationResult<TherapySessionDto>> UpdateSessionAsync(TherapySessionCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteSessionAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<TherapyGoalDto>>> GetGoalsByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<TherapyGoalDto>> CreateGoalAsync(TherapyGoalCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// status is the TherapyGoalStatus model enum, which is why this file imports
    /// ValmeRex.Data.Models.
    /// </summary>
    Task<OperationResult<TherapyGoalDto>> UpdateGoalStatusAsync(Guid id, TherapyGoalStatus status, string? currentProgress = null, CancellationToken ct = default);
    Task<OperationResult> DeleteGoalAsync(Guid id, CancellationToken ct = default);
}
