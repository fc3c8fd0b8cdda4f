/*
 * Declares two layers under RemoteAccess.Clinical: scale definitions and scored results.
 * Definitions can be listed (optionally by category), fetched, created, updated and deleted.
 * Results can be listed per patient or per scale and patient, created and deleted, but there is no
 * call to update them.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Assessment scale definitions (questionnaires with scoring) and the patients' scored results.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IAssessmentScaleService
{
    Task<OperationResult<IEnumerable<AssessmentScaleDefinitionDto>>> GetScaleDefinitionsAsync(
        string? category = null, CancellationToken ct = default);
    Task<OperationResult<AssessmentScaleDefinitionDto>> GetScaleDefinitionByIdAsync(
        Guid id, CancellationToken ct = default);
    Task<OperationResult<AssessmentScaleDefinitionDto>> CreateScaleDefinitionAsync(
        AssessmentScaleDefinitionDto dto, CancellationToken ct = default);
    /// <summary>
    /// Update takes only the DTO, without the separate id parameter that deletion has.
    /// </summary>
    Task<OperationResult<AssessmentScaleDefinitionDto>> UpdateScaleDefinitionAsync(
        AssessmentScaleDefinitionDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteScaleDefinitionAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<AssessmentResultDto>>> GetResultsByPatientAsync(
        Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// Filters by both the scale and the patient, so both ids must be given.
    /// </summary>
    Task<OperationResult<IEnumerable<AssessmentResultDto>>> GetResultsByScaleAsync(
        Guid scaleId, Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// Results are created from AssessmentResultCreateDto and come back as AssessmentResultDto.
    /// </summary>
    Task<OperationResult<AssessmentResultDto>> CreateResultAsync(
        AssessmentResultCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteResultAsync(Guid id, CancellationToken ct = default);
}
