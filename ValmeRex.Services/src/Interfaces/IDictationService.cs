using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Dictation session contract exposed remotely at Clinical access, returning OperationResult
/// throughout. Sessions can be listed in full or by patient, through two methods with the same
/// signature. They are started, updated or saved through a combined create-or-update call, each
/// with its own DTO. A transcription is approved by session id.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IDictationService
{
    Task<OperationResult<IEnumerable<DictationSessionDto>>> GetSessionsAsync(CancellationToken ct = default);
    Task<OperationResult<IEnumerable<DictationSessionDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<DictationSessionDto>>> GetPatientSessionsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<DictationSessionDto>> StartSessionAsync(DictationSessionCreateDto dto, CancellationToken ct = default);
    Task<OperationResult<DictationSessionDto>> UpdateSessionAsync(DictationSessionUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult<DictationSessionDto>> CreateOrUpdateSessionAsync(DictationSessionCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> ApproveTranscriptionAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
