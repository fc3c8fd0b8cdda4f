/*
 * Declares the asynchronous, cancellable calls that read, create, update and delete a patient's
 * adverse events, each reporting its outcome through OperationResult, with the interface marked
 * RemoteAccess.Clinical.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Adverse events (reactions, complications) recorded for a patient.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IAdverseEventService
{
    Task<OperationResult<IEnumerable<AdverseEventDto>>> GetPatientAdverseEventsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<AdverseEventDto>> GetAdverseEventByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<AdverseEventDto>> CreateAdverseEventAsync(AdverseEventDto dto, CancellationToken ct = default);
    /// <summary>
    /// Update names its target by id separately from the DTO, and delete returns a result with no
    /// payload.
    /// </summary>
    Task<OperationResult<AdverseEventDto>> UpdateAdverseEventAsync(Guid id, AdverseEventDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAdverseEventAsync(Guid id, CancellationToken ct = default);
}
