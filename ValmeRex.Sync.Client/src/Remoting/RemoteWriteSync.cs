using ValmeRex.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Follows a server-side write of read-local/write-remote data with a sync pass, so the local
/// copy that later reads use holds the server's change.
/// </summary>
public sealed class RemoteWriteSync
{
    private readonly IClientSyncCoordinator _coordinator;
    private readonly ILogger<RemoteWriteSync> _logger;

    public RemoteWriteSync(IClientSyncCoordinator coordinator, ILogger<RemoteWriteSync> logger)
    {
        _coordinator = coordinator;
        _logger = logger;
    }

    public async Task<OperationResult<T>> WriteAsync<T>(Task<OperationResult<T>> write, CancellationToken cancellationToken)
    {
        var result = await write.ConfigureAwait(false);
        if (result.Valid) await PullAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }

    public async Task<OperationResult> WriteAsync(Task<OperationResult> write, CancellationToken cancellationToken)
    {
        var result = await write.ConfigureAwait(false);
        if (result.Valid) await PullAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// The write has already succeeded on the server, so a failed sync pass is only logged; the
    /// change arrives with the next pass.
    /// </summary>
    private async Task PullAsync(CancellationToken cancellationToken)
    {
        try
        {
            var sync = await _coordinator.SyncAsync(cancellationToken).ConfigureAwait(false);
            if (!sync.Success)
                _logger.LogWarning("Sync after a remote write did not complete: {Error}", sync.ErrorMessage);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Sync after a remote write failed");
        }
    }
}
