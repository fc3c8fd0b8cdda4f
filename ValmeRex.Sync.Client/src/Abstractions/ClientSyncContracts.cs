/*
 * Declares the services the sync client relies on: context and token lookup, protocol activation,
 * database staging and provisioning, mutation capture, outbox suppression, a secure key-value
 * store and the database key.
 */
using System.Data.Common;
using ValmeRex.Sync.Client.Persistence;

namespace ValmeRex.Sync.Client.Abstractions;

public enum LocalSyncOperation
{
    Upsert,
    Delete
}

public enum ClientSyncPhase
{
    Idle,
    Uploading,
    Downloading,
    Rebasing,
    Offline,
    Error
}

public interface IClientSyncContextProvider
{
    Task<ClientSyncContext> GetCurrentAsync(CancellationToken cancellationToken = default);
}

public interface IClientTokenProvider
{
    /// <summary>
    /// forceRefresh lets a caller ask for a new token instead of a held one; the result is
    /// nullable, so callers must handle having none.
    /// </summary>
    Task<string?> GetAccessTokenAsync(
        bool forceRefresh = false,
        CancellationToken cancellationToken = default);
}

public interface IClientProtocolActivationGate
{
    Task EnsureActivatedAsync(CancellationToken cancellationToken = default);
}

public interface IClientDatabaseMigrationService
{
    Task VerifyServerCapabilitiesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a plaintext source path and a staging path, and reports the byte lengths of both in
    /// the returned record.
    /// </summary>
    Task<StagedDatabaseMigration> StageEncryptedCopyAsync(
        string plaintextSourcePath,
        string encryptedStagingPath,
        CancellationToken cancellationToken = default);
}

public interface IClientDatabaseProvisioningService
{
    /// <summary>
    /// The legacy watermark is optional; the result reports the outcome, the database path and a
    /// count of seeded mutations.
    /// </summary>
    Task<ClientDatabaseProvisioningResult> EnsureReadyAsync(
        LegacyClientSyncWatermark? legacyWatermark = null,
        CancellationToken cancellationToken = default);
}

public interface IClientMutationCapture
{
    /// <summary>
    /// The caller passes its own open connection and transaction, so capture can share the
    /// transaction of the local write.
    /// </summary>
    Task CaptureAsync(
        DbConnection connection,
        DbTransaction transaction,
        ClientSyncScope scope,
        LocalSyncMutation mutation,
        CancellationToken cancellationToken = default);
}

public interface IClientOutboxSuppression
{
    bool IsSuppressed { get; }
    /// <summary>
    /// Returns an IDisposable handle that the caller is responsible for disposing, usually in a
    /// using block.
    /// </summary>
    IDisposable Suppress();
}

public interface ISecureClientStore
{
    Task<string?> GetAsync(string key, CancellationToken cancellationToken = default);
    Task SetAsync(string key, string value, CancellationToken cancellationToken = default);
    Task RemoveAsync(string key, CancellationToken cancellationToken = default);
}

public interface IClientDatabaseKeyProvider
{
    Task<string> GetDatabaseKeyAsync(CancellationToken cancellationToken = default);
    Task<bool> HasDatabaseKeyAsync(CancellationToken cancellationToken = default);
}
