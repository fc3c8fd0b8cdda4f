/*
 * Client-side IPopulationHealthService that sends cohort, cohort member and metric operations to
 * the remote "PopulationHealthService" through RemoteServiceInvoker. Each of the nine methods
 * builds a dictionary keyed by literal parameter names, or uses NoArguments when there are none,
 * and returns the invoker's task unchanged. Nothing is cached or checked on this side, so every
 * call, reads included, becomes one remote request.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePopulationHealthService : IPopulationHealthService
{
    /// <summary>
    /// The service name sent with every cohort and metric call.
    /// </summary>
    private const string Service = "PopulationHealthService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePopulationHealthService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// Parameterless, so it passes RemoteServiceInvoker.NoArguments.
    /// </summary>
    public Task<OperationResult<IEnumerable<PopulationCohortDto>>> GetCohortsAsync(CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PopulationCohortDto>>(Service, "GetCohortsAsync", arguments: RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<PopulationCohortDto>> CreateCohortAsync(PopulationCohortDto dto, CancellationToken ct) => _invoker.InvokeAsync<PopulationCohortDto>(Service, "CreateCohortAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, ct);
    /// <summary>
    /// Sends the id and the dto as separate keys, so the id sent is this parameter and not one
    /// taken from the dto. Passing different values in the two is not caught here.
    /// </summary>
    public Task<OperationResult<PopulationCohortDto>> UpdateCohortAsync(Guid id, PopulationCohortDto dto, CancellationToken ct) => _invoker.InvokeAsync<PopulationCohortDto>(Service, "UpdateCohortAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id,
                ["dto"] = dto
            }, ct);
    public Task<OperationResult> DeleteCohortAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteCohortAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, ct);
    public Task<OperationResult<IEnumerable<CohortMemberDto>>> GetCohortMembersAsync(Guid cohortId, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<CohortMemberDto>>(Service, "GetCohortMembersAsync", arguments: new Dictionary<string, object?>
            {
                ["cohortId"] = cohortId
            }, ct);
    /// <summary>
    /// Adding a member sends the whole CohortMemberDto, while removal below takes only the
    /// membership id under "id".
    /// </summary>
    public Task<OperationResult<CohortMemberDto>> AddCohortMemberAsync(CohortMemberDto dto, CancellationToken ct) => _invoker.InvokeAsync<CohortMemberDto>(Service, "AddCohortMemberAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, ct);
    /// <summary>
    /// Returns OperationResult with no value, the same as DeleteCohortAsync.
    /// </summary>
    public Task<OperationResult> RemoveCohortMemberAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync(Service, "RemoveCohortMemberAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, ct);
    /// <summary>
    /// cohortId is nullable and always sent under its key, so a call without a cohort reaches the
    /// server as an explicit null entry.
    /// </summary>
    public Task<OperationResult<IEnumerable<PopulationMetricDto>>> GetMetricsAsync(Guid? cohortId, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PopulationMetricDto>>(Service, "GetMetricsAsync", arguments: new Dictionary<string, object?>
            {
                ["cohortId"] = cohortId
            }, ct);
    /// <summary>
    /// Records one metric from the full dto and gets the recorded PopulationMetricDto back.
    /// </summary>
    public Task<OperationResult<PopulationMetricDto>> RecordMetricAsync(PopulationMetricDto dto, CancellationToken ct) => _invoker.InvokeAsync<PopulationMetricDto>(Service, "RecordMetricAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, ct);
}
