using System.Security.Cryptography;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Keeps the client database key in the host's secure store. The key is a random 256-bit value,
/// created on first use and never shown or derived from user input.
/// </summary>
public sealed class SecureStoreDatabaseKeyProvider : IClientDatabaseKeyProvider, IDisposable
{
    private const string DatabaseKeyKey = "valmerex.client.database-key.v1";

    private readonly ISecureClientStore _secureStore;
    /// <summary>Serializes key creation, so two first callers cannot store two different keys.</summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public SecureStoreDatabaseKeyProvider(ISecureClientStore secureStore)
    {
        _secureStore = secureStore;
    }

    public async Task<string> GetDatabaseKeyAsync(CancellationToken cancellationToken = default)
    {
        var existing = await _secureStore.GetAsync(DatabaseKeyKey, cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(existing)) return existing;

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Re-read under the gate: a caller ahead may have just created the key.
            existing = await _secureStore.GetAsync(DatabaseKeyKey, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(existing)) return existing;
            var generated = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            await _secureStore.SetAsync(DatabaseKeyKey, generated, cancellationToken).ConfigureAwait(false);
            return generated;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Reports whether a key is stored, without creating one.</summary>
    public async Task<bool> HasDatabaseKeyAsync(CancellationToken cancellationToken = default) =>
        !string.IsNullOrWhiteSpace(await _secureStore.GetAsync(DatabaseKeyKey, cancellationToken).ConfigureAwait(false));

    public void Dispose() => _gate.Dispose();
}
