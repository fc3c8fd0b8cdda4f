/*
 * Client implementation of ITreatmentSeriesService that relays each method to the
 * RemoteServiceInvoker it is given. Each call sends the constant service name, the method name,
 * the arguments keyed by parameter name and the cancellation token. Reads return sequences or
 * single DTOs through the generic InvokeAsync; delete uses the non-generic overload. Nothing is
 * cached, so every call goes through the invoker again.
 */
#pragma warning disable
namespace ValmeRex.Sync.Client.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteTreatmentSeriesService : ITreatmentSeriesService {
    private const string Service = "TreatmentSeriesService";
    private readonly RemoteServiceInvoker _invoker;
    public RemoteTreatmentSeriesService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    /// <summary>
    /// Takes no filter, so it passes the shared NoArguments value rather than allocating a
    /// dictionary.
    /// </summary>
    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetActiveSeriesAsync(CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<TreatmentSeriesDto>>(Service, "GetActiveSeriesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<TreatmentSeriesDto>>(Service, "GetSeriesByPatientAsync", new Dictionary<string, object?>{ ["patientId"] = patientId }, cancellationToken);
    public Task<OperationResult<TreatmentSeriesDto>> GetSeriesByIdAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentSeriesDto>(Service, "GetSeriesByIdAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    public Task<OperationResult<TreatmentSeriesDto>> CreateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentSeriesDto>(Service, "CreateSeriesAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    /// <summary>
    /// Create and update share the same DTO type, and update sends no separate id, so the series
    /// identity must be inside dto.
    /// </summary>
    public Task<OperationResult<TreatmentSeriesDto>> UpdateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentSeriesDto>(Service, "UpdateSeriesAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteSeriesAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeleteSeriesAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    /// <summary>
    /// No counting happens locally: only the id is sent, the updated DTO comes back in the result,
    /// and a repeated call issues another request.
    /// </summary>
    public Task<OperationResult<TreatmentSeriesDto>> IncrementCompletedSessionAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentSeriesDto>(Service, "IncrementCompletedSessionAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
}
