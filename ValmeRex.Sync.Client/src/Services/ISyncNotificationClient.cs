/*
 * Connects and disconnects a sync notification channel, with async disposal from IAsyncDisposable.
 */
namespace ValmeRex.Sync.Client.Services;

public interface ISyncNotificationClient : IAsyncDisposable
{
    Task EnsureConnectedAsync(CancellationToken cancellationToken = default);
    Task DisconnectAsync(CancellationToken cancellationToken = default);
}
