/*
 * Declares a contract for patient risk scores and risk factors, with no RemoteService attribute.
 * Scores are listed per patient, read as the latest one, created from a separate create DTO and
 * deleted by id.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IRiskScoringService
{
    Task<OperationResult<IEnumerable<PatientRiskScoreDto>>> GetScoresByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientRiskScoreDto>> GetLatestScoreAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientRiskScoreDto>> CreateScoreAsync(PatientRiskScoreCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteScoreAsync(Guid id, CancellationToken cancellationToken = default);

    Task<OperationResult<IEnumerable<RiskFactorDto>>> GetRiskFactorsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<RiskFactorDto>> CreateRiskFactorAsync(RiskFactorDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike most updates here, no id is passed separately, so the RiskFactorDto itself must
    /// identify the factor.
    /// </summary>
    Task<OperationResult<RiskFactorDto>> UpdateRiskFactorAsync(RiskFactorDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteRiskFactorAsync(Guid id, CancellationToken cancellationToken = default);
}
