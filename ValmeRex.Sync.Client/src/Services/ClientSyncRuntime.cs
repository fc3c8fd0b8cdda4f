using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Observability;
using ValmeRex.Sync.Client.Persistence;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Services;

/// <summary>
/// Drives the coordinator in the background while a signed-in clinic may sync: every
/// ForegroundInterval, on request (sign-in, window activation, the sync button), when the network
/// comes back, and SaveDebounce after the last local save that queued a mutation. Passes never
/// overlap. Start and stop may be called repeatedly; a stopped runtime ignores requests.
/// </summary>
public sealed class ClientSyncRuntime : IClientSyncRuntime, IHostedService
{
    private readonly IClientSyncCoordinator _coordinator;
    private readonly ClientDbContextSyncInterceptor _interceptor;
    private readonly IClientConnectivity _connectivity;
    private readonly ClientSyncOptions _options;
    private readonly TimeProvider _timeProvider;
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    private readonly object _debounceLock = new();
    private CancellationTokenSource? _stopping;
    private SemaphoreSlim? _signal;
    private ITimer? _debounce;
    private Task? _loop;

    public ClientSyncRuntime(
        IClientSyncCoordinator coordinator,
        ClientDbContextSyncInterceptor interceptor,
        IClientConnectivity connectivity,
        IOptions<ClientSyncOptions> options,
        TimeProvider timeProvider)
    {
        _coordinator = coordinator;
        _interceptor = interceptor;
        _connectivity = connectivity;
        _options = options.Value;
        _timeProvider = timeProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        await _lifecycle.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_loop is not null)
                return;
            await _coordinator.InitializeAsync(cancellationToken).ConfigureAwait(false);
            _stopping = new CancellationTokenSource();
            // At most one request is remembered: requests made while a pass runs lead to one more.
            _signal = new SemaphoreSlim(0, 1);
            _interceptor.MutationsCaptured += OnMutationsCaptured;
            _connectivity.ConnectivityChanged += OnConnectivityChanged;
            var stopping = _stopping.Token;
            _loop = Task.Run(() => RunLoopAsync(_signal, stopping), CancellationToken.None);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _lifecycle.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_loop is null)
                return;
            _interceptor.MutationsCaptured -= OnMutationsCaptured;
            _connectivity.ConnectivityChanged -= OnConnectivityChanged;
            lock (_debounceLock)
            {
                _debounce?.Dispose();
                _debounce = null;
            }
            _stopping!.Cancel();
            try
            {
                await _loop.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // The loop ends by cancellation.
            }
            _stopping.Dispose();
            _stopping = null;
            _signal?.Dispose();
            _signal = null;
            _loop = null;
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    public Task RequestSyncAsync(CancellationToken cancellationToken = default)
    {
        Signal();
        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync().ConfigureAwait(false);
    }

    private async Task RunLoopAsync(SemaphoreSlim signal, CancellationToken stopping)
    {
        while (!stopping.IsCancellationRequested)
        {
            // Wakes on a request or when the interval passes, whichever comes first. The losing
            // wait is cancelled so it cannot swallow a later request.
            using (var wait = CancellationTokenSource.CreateLinkedTokenSource(stopping))
            {
                var signalled = signal.WaitAsync(wait.Token);
                var interval = Task.Delay(_options.ForegroundInterval, _timeProvider, wait.Token);
                await Task.WhenAny(signalled, interval).ConfigureAwait(false);
                wait.Cancel();
            }
            if (stopping.IsCancellationRequested)
                break;
            if (!_connectivity.IsOnline)
                continue;
            try
            {
                await _coordinator.SyncAsync(stopping).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (stopping.IsCancellationRequested)
            {
                break;
            }
            catch (Exception)
            {
                // The coordinator reports its own failures through its status; the loop carries on.
                ClientSyncTelemetry.RecordError();
            }
        }
    }

    private void Signal()
    {
        try
        {
            _signal?.Release();
        }
        catch (SemaphoreFullException)
        {
            // A request is already pending.
        }
        catch (ObjectDisposedException)
        {
            // Stopped meanwhile.
        }
    }

    private void OnMutationsCaptured(object? sender, EventArgs args)
    {
        if (_options.SaveDebounce <= TimeSpan.Zero)
        {
            Signal();
            return;
        }
        // Each save restarts the wait, so a burst of saves leads to one sync after the last one.
        lock (_debounceLock)
        {
            _debounce ??= _timeProvider.CreateTimer(_ => Signal(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            _debounce.Change(_options.SaveDebounce, Timeout.InfiniteTimeSpan);
        }
    }

    private void OnConnectivityChanged(object? sender, bool isOnline)
    {
        if (isOnline)
            Signal();
    }
}
