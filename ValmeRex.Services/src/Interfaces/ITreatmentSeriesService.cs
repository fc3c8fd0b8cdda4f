/*
 * Remote contract at the FrontDesk access level for treatment series. It lists active series or a
 * patient's series, fetches, creates, updates and deletes a series, and advances its
 * completed-session count.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ITreatmentSeriesService
{
    Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetActiveSeriesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentSeriesDto>> GetSeriesByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentSeriesDto>> CreateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentSeriesDto>> UpdateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteSeriesAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the series as it stands after the increment, so callers can show the new count
    /// without a second fetch.
    /// </summary>
    Task<OperationResult<TreatmentSeriesDto>> IncrementCompletedSessionAsync(Guid id, CancellationToken cancellationToken = default);
}
