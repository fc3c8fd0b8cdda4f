/*
 * Declares Billing-level care episode handling: list a patient's active episodes, fetch by id, and
 * create, update, complete or cancel an episode.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface ICareEpisodeService
{
    Task<OperationResult<IEnumerable<CareEpisodeDto>>> GetActiveEpisodesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<CareEpisodeDto>> GetEpisodeByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<CareEpisodeDto>> CreateEpisodeAsync(CareEpisodeCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<CareEpisodeDto>> UpdateEpisodeAsync(CareEpisodeCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Completing returns the episode DTO, while cancelling returns a bare OperationResult.
    /// </summary>
    Task<OperationResult<CareEpisodeDto>> CompleteEpisodeAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> CancelEpisodeAsync(Guid id, CancellationToken cancellationToken = default);
}
