using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Offloading;

/// <summary>
/// Background-thread offload decorator for <see cref="ITreatmentSeriesService"/>.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedTreatmentSeriesService : ITreatmentSeriesService
{
    private readonly Func<ITreatmentSeriesService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private ITreatmentSeriesService? _inner;

    public OffloadedTreatmentSeriesService(Func<ITreatmentSeriesService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private ITreatmentSeriesService Inner => _inner ??= _resolve();

    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetActiveSeriesAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetActiveSeriesAsync(cancellationToken), cancellationToken);

    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetSeriesByPatientAsync(patientId, cancellationToken), cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> GetSeriesByIdAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetSeriesByIdAsync(id, cancellationToken), cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> CreateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.CreateSeriesAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> UpdateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.UpdateSeriesAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteSeriesAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.DeleteSeriesAsync(id, cancellationToken), cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> IncrementCompletedSessionAsync(Guid id, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.IncrementCompletedSessionAsync(id, cancellationToken), cancellationToken);
}
