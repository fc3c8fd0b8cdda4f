using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Diagnosis suggestions for a patient's findings, their history and acceptance.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IAiDiagnosisService
{
    Task<OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>> GetSuggestionsAsync(AiDiagnosisRequestDto request, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<AiDiagnosisSuggestionDto>>> GetHistoryAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult> AcceptSuggestionAsync(Guid id, CancellationToken ct = default);
}
