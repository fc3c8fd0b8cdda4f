namespace ValmeRex.Sync.Client.Abstractions;

/// <summary>
/// Platform-neutral connectivity signal supplied by the host.
/// No operating-system API is available in the shared core.
/// </summary>
public interface IClientConnectivity
{
    /// <summary>
    /// Whether the current host reports a usable network endpoint. This is a
    /// cheap pre-send estimate from the platform and is never the sole guard.
    /// </summary>
    bool IsOnline { get; }

    /// <summary>Raised when the current host's cheap online estimate changes.</summary>
    event EventHandler<bool>? ConnectivityChanged;

    /// <summary>
    /// Defaults to IsOnline. A host may override it to report raw network presence separately from
    /// the usable-endpoint estimate.
    /// </summary>
    bool HasNetwork => IsOnline;
}
