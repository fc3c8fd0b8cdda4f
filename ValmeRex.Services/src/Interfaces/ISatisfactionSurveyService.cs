/*
 * Declares a FrontDesk-tagged remote contract for satisfaction surveys. Surveys can be listed per
 * patient or as the most recent, created from a separate create DTO, deleted by id, or summarized
 * as statistics.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ISatisfactionSurveyService
{
    Task<OperationResult<IEnumerable<SatisfactionSurveyDto>>> GetSurveysByPatientAsync(Guid patientId, CancellationToken ct = default);
    /// <summary>
    /// The count defaults to 50 when not given.
    /// </summary>
    Task<OperationResult<IEnumerable<SatisfactionSurveyDto>>> GetRecentSurveysAsync(int count = 50, CancellationToken ct = default);
    Task<OperationResult<SatisfactionSurveyDto>> CreateSurveyAsync(SatisfactionSurveyCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteSurveyAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// Both date bounds are optional.
    /// </summary>
    Task<OperationResult<SatisfactionStatisticsDto>> GetStatisticsAsync(DateTime? from = null, DateTime? to = null, CancellationToken ct = default);
}
