/*
 * Controls the lifetime of background sync: start, stop and request a sync, with async disposal
 * from IAsyncDisposable.
 */
namespace ValmeRex.Sync.Client.Abstractions;

public interface IClientSyncRuntime : IAsyncDisposable
{
    Task StartAsync(CancellationToken cancellationToken = default);
    Task StopAsync(CancellationToken cancellationToken = default);
    Task RequestSyncAsync(CancellationToken cancellationToken = default);
}
