namespace ValmeRex.Sync.Client.Services;

/// <summary>
/// A profile has a persisted session but has never completed sync-protocol
/// negotiation for the active device. Its existing offline cache must not be
/// activated until the server recognizes the installed Client protocol.
/// </summary>
public sealed class ClientProtocolActivationRequiredException : InvalidOperationException
{
    /// <summary>
    /// Carries the profile ID and API base URI alongside the message. The underlying failure is
    /// kept as the inner exception.
    /// </summary>
    public ClientProtocolActivationRequiredException(
        string serverProfileId,
        Uri serverBaseUri,
        Exception innerException)
        : base($"The server profile '{serverProfileId}' must be contacted successfully before its offline cache can be activated.", innerException)
    {
        ServerProfileId = serverProfileId;
        ServerBaseUri = serverBaseUri;
    }

    public string ServerProfileId { get; }

    public Uri ServerBaseUri { get; }
}
