/*
 * Implements the booking resource contract by splitting calls by direction. The three read methods
 * forward unchanged to the offline reference service. Create, update and delete call the remote
 * service and hand its pending task to the shared write sync object. The class keeps no state
 * beyond its three injected collaborators, and its read methods never call the remote service.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Booking resources are server-authoritative: reads come from the local cache, writes go to the
/// server and are then synced back.
/// </summary>
internal sealed class HybridBookingResourceService : IBookingResourceService
{
    private readonly OfflineBookingResourceReferenceService _local;
    private readonly RemoteBookingResourceService _remote;
    private readonly RemoteWriteSync _writeSync;

    public HybridBookingResourceService(OfflineBookingResourceReferenceService local, RemoteBookingResourceService remote, RemoteWriteSync writeSync)
    {
        _local = local;
        _remote = remote;
        _writeSync = writeSync;
    }

    public Task<OperationResult<IEnumerable<BookingResourceDto>>> GetAllResourcesAsync(CancellationToken cancellationToken = default)
        => _local.GetAllResourcesAsync(cancellationToken);

    public Task<OperationResult<IEnumerable<BookingResourceDto>>> GetActiveResourcesAsync(CancellationToken cancellationToken = default)
        => _local.GetActiveResourcesAsync(cancellationToken);

    public Task<OperationResult<BookingResourceDto>> GetResourceByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => _local.GetResourceByIdAsync(id, cancellationToken);

    /// <summary>
    /// The remote create starts when this argument is evaluated, so the request is already in
    /// flight when WriteAsync receives it. WriteAsync gets a task rather than a factory, so it
    /// cannot delay or repeat the call. The same cancellation token reaches both the remote call
    /// and WriteAsync, and update and delete below follow the same pattern.
    /// </summary>
    public Task<OperationResult<BookingResourceDto>> CreateResourceAsync(BookingResourceCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.CreateResourceAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult<BookingResourceDto>> UpdateResourceAsync(BookingResourceCreateUpdateDto dto, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.UpdateResourceAsync(dto, cancellationToken), cancellationToken);

    public Task<OperationResult> DeleteResourceAsync(Guid id, CancellationToken cancellationToken = default)
        => _writeSync.WriteAsync(_remote.DeleteResourceAsync(id, cancellationToken), cancellationToken);
}
