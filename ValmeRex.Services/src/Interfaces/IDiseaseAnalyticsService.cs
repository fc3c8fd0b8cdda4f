using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Disease-pattern analytics over a patient population.
/// </summary>
[RemoteService(RemoteAccess.Reports)]
public interface IDiseaseAnalyticsService
{
    /// <summary>
    /// Every filter criterion travels in the single DTO, and the result is a collection of
    /// patterns.
    /// </summary>
    Task<OperationResult<IEnumerable<DiseasePatternDto>>> GetPatternAnalysisAsync(DiseasePatternFilterDto filter, CancellationToken cancellationToken = default);
}
