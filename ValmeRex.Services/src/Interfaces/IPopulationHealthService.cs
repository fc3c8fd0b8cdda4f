/*
 * Declares population health operations in three groups: cohort create, read, update and delete;
 * cohort membership; and metrics that can be filtered by cohort. Members and metrics refer to
 * cohorts by id. It is marked with RemoteService(RemoteAccess.Reports).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Reports)]
public interface IPopulationHealthService
{
    Task<OperationResult<IEnumerable<PopulationCohortDto>>> GetCohortsAsync(CancellationToken ct = default);
    Task<OperationResult<PopulationCohortDto?>> CreateCohortAsync(PopulationCohortDto dto, CancellationToken ct = default);
    /// <summary>
    /// Update takes both the cohort id and a DTO.
    /// </summary>
    Task<OperationResult<PopulationCohortDto?>> UpdateCohortAsync(Guid id, PopulationCohortDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteCohortAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<CohortMemberDto>>> GetCohortMembersAsync(Guid cohortId, CancellationToken ct = default);
    /// <summary>
    /// A member is added from a single DTO, with no separate cohort id parameter.
    /// </summary>
    Task<OperationResult<CohortMemberDto?>> AddCohortMemberAsync(CohortMemberDto dto, CancellationToken ct = default);
    /// <summary>
    /// Removal takes a single id and no cohort id.
    /// </summary>
    Task<OperationResult> RemoveCohortMemberAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// The cohort filter is optional and defaults to null.
    /// </summary>
    Task<OperationResult<IEnumerable<PopulationMetricDto>>> GetMetricsAsync(Guid? cohortId = null, CancellationToken ct = default);
    Task<OperationResult<PopulationMetricDto?>> RecordMetricAsync(PopulationMetricDto dto, CancellationToken ct = default);
}
