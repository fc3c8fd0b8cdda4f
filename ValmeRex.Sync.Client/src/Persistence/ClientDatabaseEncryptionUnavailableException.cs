namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// The encrypted cache cannot be used: no key, the cipher extension is not active, or a file
/// meant to be encrypted reads without its key. Plaintext is never used instead.
/// </summary>
public sealed class ClientDatabaseEncryptionUnavailableException : InvalidOperationException
{
    public ClientDatabaseEncryptionUnavailableException(string message)
        : base(message)
    {
    }
}
