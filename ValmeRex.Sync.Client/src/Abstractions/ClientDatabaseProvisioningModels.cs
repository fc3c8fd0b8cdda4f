/*
 * Records and an enum that carry results out of sync and database provisioning calls: a per-sync
 * summary, a staged encrypted database copy, a legacy watermark input, and how the client database
 * was made ready.
 */
namespace ValmeRex.Sync.Client.Abstractions;

public sealed record ClientSyncResult(
    bool Success,
    int Uploaded,
    int Downloaded,
    int Conflicts,
    long Cursor,
    bool Rebased,
    string? ErrorMessage = null)
{
    /// <summary>
    /// Builds a failed result with all three counts zero and Rebased false, but keeps the caller's
    /// cursor alongside the error.
    /// </summary>
    public static ClientSyncResult Failed(long cursor, string error)
        => new(false, 0, 0, 0, cursor, false, error);
}

public sealed record StagedDatabaseMigration(
    string PlaintextSourcePath,
    string EncryptedStagingPath,
    long SourceLength,
    long EncryptedLength);

public sealed record LegacyClientSyncWatermark(
    Guid TenantId,
    string DeviceId,
    DateTimeOffset? LastSuccessfulSyncAt,
    string? TenantKey = null);

public enum ClientDatabaseProvisioningOutcome
{
    CreatedEncrypted,
    AlreadyEncrypted,
    MigratedPlaintext,
    ReplacedUnreadable
}

public sealed record ClientDatabaseProvisioningResult(
    ClientDatabaseProvisioningOutcome Outcome,
    string DatabasePath,
    string? EncryptedRecoveryPath,
    int SeededMutations);
