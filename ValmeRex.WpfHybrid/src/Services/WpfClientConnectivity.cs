using System.Net.NetworkInformation;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// The Windows network signal: online while any network interface is up, and a change event from
/// the operating system's network-availability notification.
/// </summary>
public sealed class WpfClientConnectivity : IClientConnectivity, IDisposable
{
    private volatile bool _isOnline;

    public WpfClientConnectivity()
    {
        _isOnline = NetworkInterface.GetIsNetworkAvailable();
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
    }

    public bool IsOnline => _isOnline;

    public event EventHandler<bool>? ConnectivityChanged;

    /// <summary>
    /// Raised on a thread-pool thread, and only when the value actually changes.
    /// </summary>
    private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs args)
    {
        if (_isOnline == args.IsAvailable)
        {
            return;
        }

        _isOnline = args.IsAvailable;
        ConnectivityChanged?.Invoke(this, args.IsAvailable);
    }

    public void Dispose() => NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
}
