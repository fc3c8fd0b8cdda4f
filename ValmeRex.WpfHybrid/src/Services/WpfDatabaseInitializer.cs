using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Persistence;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Provisions the encrypted client database (creating it, or replacing an unreadable file; no
/// legacy watermark is passed, so a plaintext file is refused rather than migrated) and opens
/// it once through the encrypted connection factory, which then hands every scope its connection
/// through OpenInitialized. Must finish before any page resolves a DbContext.
/// </summary>
public sealed class WpfDatabaseInitializer
{
    private readonly IClientDatabaseProvisioningService _provisioning;
    private readonly IEncryptedSqliteConnectionFactory _connections;
    private readonly WpfClientDatabaseLocation _location;

    public WpfDatabaseInitializer(
        IClientDatabaseProvisioningService provisioning,
        IEncryptedSqliteConnectionFactory connections,
        WpfClientDatabaseLocation location)
    {
        _provisioning = provisioning;
        _connections = connections;
        _location = location;
    }

    /// <summary>
    /// True once the database is ready for scoped connections.
    /// </summary>
    public bool IsInitialized { get; private set; }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await _provisioning.EnsureReadyAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        // The factory remembers the validated settings of a path only after OpenAsync succeeds;
        // this first connection is needed for nothing else.
        await using (await _connections.OpenAsync(_location.Path, cancellationToken).ConfigureAwait(false))
        {
        }

        IsInitialized = true;
    }
}
