namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// The encrypted client database cannot be opened: the key is missing or the cipher extension is
/// not active. There is no plaintext fallback.
/// </summary>
public sealed class ClientDatabaseEncryptionUnavailableException : InvalidOperationException
{
    public ClientDatabaseEncryptionUnavailableException(string message)
        : base(message)
    {
    }
}
