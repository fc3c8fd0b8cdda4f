/*
 * Holds the sync client's settings, bound from the "ClientSync" configuration section or set in
 * code, with defaults for batch and page sizes, timing intervals and activation retries. Validate
 * checks every value against its allowed range and throws InvalidOperationException at the first
 * one out of range, so a bad setting stops with a message naming that setting.
 */
using System;
using System.IO;

namespace ValmeRex.Sync.Client;

public sealed class ClientSyncOptions
{
    public const string SectionName = "ClientSync";

    public string MetadataDatabasePath { get; set; } = string.Empty;
    public bool AllowInsecureLoopback { get; set; }
    /// <summary>
    /// The default of 250 is exactly the upper bound Validate accepts, so raising this default
    /// without widening the check would make the default configuration fail.
    /// </summary>
    public int BatchSize { get; set; } = 250;
    public int PageSize { get; set; } = 250;
    public int SnapshotPageSize { get; set; } = 500;
    public TimeSpan ForegroundInterval { get; set; } = TimeSpan.FromMinutes(5);
    public TimeSpan SaveDebounce { get; set; } = TimeSpan.FromSeconds(2);
    public TimeSpan OfflineSessionLifetime { get; set; } = TimeSpan.FromDays(7);
    public TimeSpan ActivationTimeout { get; set; } = TimeSpan.FromSeconds(30);
    public TimeSpan ActivationInitialRetryDelay { get; set; } = TimeSpan.FromMilliseconds(500);

    internal void Validate()
    {
        // IsPathFullyQualified rejects relative paths such as "data/sync.db", and on Windows also
        // drive-relative forms such as "C:sync.db", so the database location never depends on the
        // current working directory.
        if (string.IsNullOrWhiteSpace(MetadataDatabasePath) || !Path.IsPathFullyQualified(MetadataDatabasePath))
        {
            throw new InvalidOperationException("ClientSync:MetadataDatabasePath must be an absolute path.");
        }
        if (BatchSize is < 1 or > 250)
        {
            throw new InvalidOperationException("ClientSync:BatchSize must be between 1 and 250.");
        }
        if (PageSize is < 1 or > 1000)
        {
            throw new InvalidOperationException("ClientSync:PageSize must be between 1 and 1000.");
        }
        if (SnapshotPageSize is < 1 or > 1000)
        {
            throw new InvalidOperationException("ClientSync:SnapshotPageSize must be between 1 and 1000.");
        }
        // SaveDebounce uses a strict less-than check, so zero is allowed and means no debounce,
        // while the other two intervals must be above zero.
        if (ForegroundInterval <= TimeSpan.Zero || SaveDebounce < TimeSpan.Zero || OfflineSessionLifetime <= TimeSpan.Zero)
        {
            throw new InvalidOperationException("Client sync intervals must be valid positive durations.");
        }
        // Together with the check above, this keeps the lifetime within (0, 7 days], and the
        // default of seven days sits exactly on the limit.
        if (OfflineSessionLifetime > TimeSpan.FromDays(7))
        {
            throw new InvalidOperationException("ClientSync:OfflineSessionLifetime cannot exceed seven days.");
        }
        if (ActivationTimeout <= TimeSpan.Zero || ActivationTimeout > TimeSpan.FromMinutes(2))
        {
            throw new InvalidOperationException("ClientSync:ActivationTimeout must be greater than zero and no more than two minutes.");
        }
        // ActivationTimeout is checked first, so this comparison is made against a timeout already
        // known to be valid. With the defaults, 500 ms ≤ 30 s passes, but a 45 s delay with a 30 s
        // timeout fails.
        if (ActivationInitialRetryDelay <= TimeSpan.Zero || ActivationInitialRetryDelay > ActivationTimeout)
        {
            throw new InvalidOperationException("ClientSync:ActivationInitialRetryDelay must be greater than zero and no greater than ActivationTimeout.");
        }
    }
}
