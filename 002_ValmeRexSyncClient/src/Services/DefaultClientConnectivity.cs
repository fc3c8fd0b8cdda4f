using System.Net.NetworkInformation;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Services;

/// <summary>
/// The connectivity signal used when the host registers none: the runtime's own network
/// availability, which reports whether any network interface is up.
/// </summary>
public sealed class DefaultClientConnectivity : IClientConnectivity, IDisposable
{
    private readonly object _gate = new();
    private bool _isOnline;

    public DefaultClientConnectivity()
    {
        _isOnline = NetworkInterface.GetIsNetworkAvailable();
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
    }

    public bool IsOnline
    {
        get { lock (_gate) return _isOnline; }
    }

    public event EventHandler<bool>? ConnectivityChanged;

    private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs args)
    {
        // Raised only on a real change, with the new estimate.
        lock (_gate)
        {
            if (_isOnline == args.IsAvailable) return;
            _isOnline = args.IsAvailable;
        }
        ConnectivityChanged?.Invoke(this, args.IsAvailable);
    }

    public void Dispose() => NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
}
