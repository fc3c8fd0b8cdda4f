using System.Security.Cryptography;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Keeps the client database key in the host's secure store. The key is 32 random bytes, made on
/// first use and kept for good: losing it makes the encrypted cache unreadable, which provisioning
/// then replaces.
/// </summary>
public sealed class SecureStoreDatabaseKeyProvider : IClientDatabaseKeyProvider
{
    private const string DatabaseKeyName = "valmerex.client.database-key.v1";
    private readonly ISecureClientStore _secureStore;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public SecureStoreDatabaseKeyProvider(ISecureClientStore secureStore)
    {
        _secureStore = secureStore;
    }

    public async Task<string> GetDatabaseKeyAsync(CancellationToken cancellationToken = default)
    {
        var existing = await _secureStore.GetAsync(DatabaseKeyName, cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(existing))
            return existing;
        // Only one caller creates the key; the others read the one it stored.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            existing = await _secureStore.GetAsync(DatabaseKeyName, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(existing))
                return existing;
            var generated = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            await _secureStore.SetAsync(DatabaseKeyName, generated, cancellationToken).ConfigureAwait(false);
            return generated;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<bool> HasDatabaseKeyAsync(CancellationToken cancellationToken = default)
        => !string.IsNullOrWhiteSpace(await _secureStore.GetAsync(DatabaseKeyName, cancellationToken).ConfigureAwait(false));
}
