/*
 * Defines one process-wide meter and its instruments, created once as static fields and fed
 * through internal recording methods that the sync client calls at points in a batch, snapshot,
 * rebase, status or notification flow. Counters receive only positive increments, so zero or
 * negative counts are dropped. Histograms record every sample but clamp negatives to zero. No tags
 * are attached to any measurement, which keeps cardinality fixed. The class holds no state beyond
 * the instruments, so the methods can be called in any order.
 */
using System.Diagnostics.Metrics;

namespace ValmeRex.Sync.Client.Observability;

/// <summary>
/// Low-cardinality client telemetry. Values are recorded for the host's
/// configured listeners; client sync never depends on a metrics exporter being active.
/// </summary>
internal static class ClientSyncTelemetry
{
    /// <summary>
    /// Listeners select instruments by this meter name, so renaming it stops them from receiving
    /// any of these values.
    /// </summary>
    internal const string MeterName = "ValmeRex.Sync.Client";
    /// <summary>
    /// The meter lives for the whole process and is never disposed. The second argument is the
    /// version reported to listeners alongside the name.
    /// </summary>
    private static readonly Meter Meter = new(MeterName, "2.0.0");

    /// <summary>
    /// Durations are stored as fractional seconds to match the "s" unit. The record methods below
    /// convert from TimeSpan.
    /// </summary>
    private static readonly Histogram<double> SyncDuration = Meter.CreateHistogram<double>(
        "valmerex.sync.client.duration",
        unit: "s",
        description: "Elapsed time for a foreground synchronization attempt.");
    private static readonly Histogram<double> RebaseDuration = Meter.CreateHistogram<double>(
        "valmerex.sync.client.rebase.duration",
        unit: "s",
        description: "Elapsed time for an explicit client rebase attempt.");
    private static readonly Counter<long> Batches = Meter.CreateCounter<long>(
        "valmerex.sync.client.batches",
        unit: "{batch}",
        description: "Sync V2 batch requests attempted by the client.");
    private static readonly Counter<long> UploadAttempts = Meter.CreateCounter<long>(
        "valmerex.sync.client.mutations.upload_attempts",
        unit: "{mutation}",
        description: "Outbox mutations included in client batch requests.");
    private static readonly Counter<long> Uploaded = Meter.CreateCounter<long>(
        "valmerex.sync.client.mutations.uploaded",
        unit: "{mutation}",
        description: "Client mutations acknowledged as applied by the server.");
    private static readonly Counter<long> Downloaded = Meter.CreateCounter<long>(
        "valmerex.sync.client.changes.downloaded",
        unit: "{change}",
        description: "Authoritative records downloaded by the client.");
    /// <summary>
    /// Sampled once per completed batch, so its distribution shows how far behind the client stays
    /// between batches.
    /// </summary>
    private static readonly Histogram<long> CursorLag = Meter.CreateHistogram<long>(
        "valmerex.sync.client.cursor.lag",
        unit: "{cursor}",
        description: "Remaining server cursor distance after a batch response.");
    private static readonly Histogram<long> Checkpoint = Meter.CreateHistogram<long>(
        "valmerex.sync.client.cursor.checkpoint",
        unit: "{cursor}",
        description: "Samples of the durable client cursor checkpoint.");
    private static readonly Histogram<long> Pending = Meter.CreateHistogram<long>(
        "valmerex.sync.client.mutations.pending",
        unit: "{mutation}",
        description: "Samples of pending client outbox mutations.");
    private static readonly Counter<long> ConflictsDetected = Meter.CreateCounter<long>(
        "valmerex.sync.client.conflicts.detected",
        unit: "{conflict}",
        description: "Server-wins conflicts detected by the client.");
    private static readonly Histogram<long> ConflictsPending = Meter.CreateHistogram<long>(
        "valmerex.sync.client.conflicts.pending",
        unit: "{conflict}",
        description: "Samples of unresolved client conflicts.");
    private static readonly Counter<long> Retries = Meter.CreateCounter<long>(
        "valmerex.sync.client.retries",
        unit: "{retry}",
        description: "Client sync operations retried after an earlier failure or token rejection.");
    private static readonly Counter<long> Errors = Meter.CreateCounter<long>(
        "valmerex.sync.client.errors",
        unit: "{error}",
        description: "Client synchronization errors.");
    private static readonly Counter<long> NotificationConnectionFailures =
        Meter.CreateCounter<long>("valmerex.sync.client.notifications.connection_failures",
            unit: "{failure}",
            description: "Client SignalR notification connection failures.");
    private static readonly Counter<long> NotificationRequestFailures =
        Meter.CreateCounter<long>("valmerex.sync.client.notifications.request_failures",
            unit: "{failure}",
            description: "Failures while turning a SignalR notification into a sync request.");

    internal static void RecordSyncDuration(TimeSpan duration)
        => SyncDuration.Record(duration.TotalSeconds);

    internal static void RecordRebaseDuration(TimeSpan duration)
        => RebaseDuration.Record(duration.TotalSeconds);

    /// <summary>
    /// Counts the batch unconditionally, while each mutation count is added only when positive. For
    /// example, (5, 2) adds 1 batch, 5 upload attempts and 2 retries, and (0, 0) adds only the
    /// batch.
    /// </summary>
    internal static void RecordBatchStarted(int mutationCount, int retryingMutationCount)
    {
        Batches.Add(1);
        if (mutationCount > 0) UploadAttempts.Add(mutationCount);
        // Retrying mutations share the Retries counter with RecordRetry, so that total mixes
        // per-mutation and per-operation retries.
        if (retryingMutationCount > 0) Retries.Add(retryingMutationCount);
    }

    /// <summary>
    /// Counter values are skipped when they are not positive. The two histograms are always
    /// sampled, so every completed batch yields one checkpoint and one lag value.
    /// </summary>
    internal static void RecordBatchCompleted(
        int uploaded,
        int downloaded,
        int conflicts,
        long checkpoint,
        long cursorLag)
    {
        if (uploaded > 0) Uploaded.Add(uploaded);
        if (downloaded > 0) Downloaded.Add(downloaded);
        if (conflicts > 0) ConflictsDetected.Add(conflicts);
        // Negative inputs are clamped before recording, so a checkpoint of -1 is recorded as 0.
        Checkpoint.Record(Math.Max(0, checkpoint));
        CursorLag.Record(Math.Max(0, cursorLag));
    }

    /// <summary>
    /// Snapshot pages add to the same Downloaded counter as batches. They leave the checkpoint and
    /// lag histograms untouched.
    /// </summary>
    internal static void RecordSnapshotPage(int downloaded)
    {
        if (downloaded > 0) Downloaded.Add(downloaded);
    }

    /// <summary>
    /// Shares the Checkpoint histogram with RecordBatchCompleted, so its samples come from both
    /// batch completions and status reports.
    /// </summary>
    internal static void RecordStatus(long checkpoint, int pending, int conflicts)
    {
        Checkpoint.Record(Math.Max(0, checkpoint));
        Pending.Record(Math.Max(0, pending));
        ConflictsPending.Record(Math.Max(0, conflicts));
    }

    internal static void RecordRetry() => Retries.Add(1);
    internal static void RecordError() => Errors.Add(1);
    internal static void RecordNotificationConnectionFailure() => NotificationConnectionFailures.Add(1);
    internal static void RecordNotificationRequestFailure() => NotificationRequestFailures.Add(1);
}
