namespace ValmeRex.Sync.Client.Services;

/// <summary>
/// The server publishes no sync notification hub, so there is no push channel to open: changes
/// from other devices arrive with the runtime's interval, activation and after-save passes. The
/// client only tracks whether a connection was asked for, so callers can connect and disconnect
/// freely.
/// </summary>
public sealed class SyncNotificationClient : ISyncNotificationClient
{
    private int _connected;

    public bool IsConnected => Volatile.Read(ref _connected) == 1;

    public Task EnsureConnectedAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Interlocked.Exchange(ref _connected, 1);
        return Task.CompletedTask;
    }

    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        Interlocked.Exchange(ref _connected, 0);
        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        Interlocked.Exchange(ref _connected, 0);
        return ValueTask.CompletedTask;
    }
}
