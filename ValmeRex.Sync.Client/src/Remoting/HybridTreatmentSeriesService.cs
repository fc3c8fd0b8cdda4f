/*
 * Splits the treatment series contract by direction. Active, per-patient and by-id reads forward
 * to the offline reference service. The four writes call the remote service and pass its running
 * task to the shared write sync object. The injected collaborators are the only state, and each
 * write passes the same cancellation token to both the remote call and WriteAsync.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Treatment series are server-authoritative: reads come from the local cache, writes (including
/// counting a completed session) go to the server and are then synced back.
/// </summary>
internal sealed class HybridTreatmentSeriesService : ITreatmentSeriesService
{
    private readonly OfflineTreatmentSeriesReferenceService _local;
    private readonly RemoteTreatmentSeriesService _remote;
    private readonly RemoteWriteSync _writeSync;

    public HybridTreatmentSeriesService(OfflineTreatmentSeriesReferenceService local, RemoteTreatmentSeriesService remote, RemoteWriteSync writeSync)
    {
        _local = local;
        _remote = remote;
        _writeSync = writeSync;
    }

    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetActiveSeriesAsync(CancellationToken cancellationToken = default)
        => _local.GetActiveSeriesAsync(cancellationToken);

    /// <summary>
    /// Filtering by patient is left entirely to the local service; this method passes the id
    /// through without any check.
    /// </summary>
    public Task<OperationResult<IEnumerable<TreatmentSeriesDto>>> GetSeriesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
        => _local.GetSeriesByPatientAsync(patientId, cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> GetSeriesByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => _local.GetSeriesByIdAsync(id, cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> CreateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.CreateSeriesAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<TreatmentSeriesDto>> UpdateSeriesAsync(TreatmentSeriesCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.UpdateSeriesAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteSeriesAsync(Guid id, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.DeleteSeriesAsync(id, cancellationToken), cancellationToken);

    /// <summary>
    /// This method adjusts no local count itself. The increment goes out as a remote call, started
    /// before WriteAsync receives its task, and the returned series comes back through WriteAsync.
    /// </summary>
    public Task<OperationResult<TreatmentSeriesDto>> IncrementCompletedSessionAsync(Guid id, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.IncrementCompletedSessionAsync(id, cancellationToken), cancellationToken);
}
