using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Services;

/// <summary>
/// Used when the host supplies no connectivity signal. The shared core has no operating-system
/// network API, so it assumes the network is there and never raises a change; a failed request
/// is what marks sync offline.
/// </summary>
public sealed class DefaultClientConnectivity : IClientConnectivity
{
    public bool IsOnline => true;

    public event EventHandler<bool>? ConnectivityChanged
    {
        add { }
        remove { }
    }
}
