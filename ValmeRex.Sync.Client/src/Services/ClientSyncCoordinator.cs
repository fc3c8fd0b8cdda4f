/*
 * Drives the client's sync against the server and keeps a status snapshot that callers can read or
 * receive through StatusChanged. SyncAsync and RebaseAsync both enter RunAsync behind a
 * single-slot semaphore. RunAsync loops over SendBatchAsync, which claims outbox rows from the
 * store, sends them with the pull cursor, records conflicts and applies pulled changes, and it
 * switches to DownloadSnapshotAsync when a snapshot is needed. Status fields live behind
 * _statusLock and are republished as a ClientSyncStatus after each state change. The conflict
 * methods work on the records SendBatchAsync stored and re-queue local values through the same
 * outbox.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Observability;
using ValmeRex.Sync.Client.Persistence;
using ValmeRex.Sync.Client.Transport;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Services;

/// <summary>
/// Runs one sync at a time for the signed-in clinic on the active server profile. A pass sends the
/// outbox in batches; each batch reply acknowledges mutations, reports server-wins conflicts (the
/// server row is applied and the local values kept as a conflict) and carries the journal changes
/// after the checkpoint. When the server asks for a snapshot (first sync, or the checkpoint fell
/// below the journal's retention floor) the snapshot pages are applied and the checkpoint moves to
/// the snapshot's upper cursor. Pulled rows that still have a local change queued are skipped
/// unless the server forces them, so an unsent edit is never overwritten silently.
/// </summary>
public sealed class ClientSyncCoordinator : IClientSyncCoordinator
{
    private readonly IClientSyncStore _store;
    private readonly ISyncV2Transport _transport;
    private readonly IClientSyncChangeApplier _applier;
    private readonly IClientSyncContextProvider _contexts;
    private readonly IServerProfileStore _profiles;
    private readonly IClientConnectivity _connectivity;
    private readonly IClientProtocolActivationGate _activation;
    private readonly ClientSyncOptions _options;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Serializes whole runs: a second SyncAsync or RebaseAsync waits here until the first releases
    /// in RunAsync's finally block, and the wait itself honors cancellation.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Guards the status fields below, which the running sync writes while GetStatusAsync and
    /// status publishing may read them concurrently.
    /// </summary>
    private readonly object _statusLock = new();
    private ClientSyncPhase _phase = ClientSyncPhase.Idle;
    private bool _isRunning;
    private double? _progress;
    private string? _lastError;
    private DateTimeOffset? _lastSuccessAt;
    /// <summary>
    /// In-memory copy of the last cursor; GetStatusAsync prefers the stored checkpoint whenever a
    /// scope resolves, so this value mainly answers when no profile or clinic is selected.
    /// </summary>
    private long _cursor;

    public ClientSyncCoordinator(
        IClientSyncStore store,
        ISyncV2Transport transport,
        IClientSyncChangeApplier applier,
        IClientSyncContextProvider contexts,
        IServerProfileStore profiles,
        IClientConnectivity connectivity,
        IClientProtocolActivationGate activation,
        IOptions<ClientSyncOptions> options,
        TimeProvider timeProvider)
    {
        _store = store;
        _transport = transport;
        _applier = applier;
        _contexts = contexts;
        _profiles = profiles;
        _connectivity = connectivity;
        _activation = activation;
        _options = options.Value;
        _timeProvider = timeProvider;
    }

    public event EventHandler<ClientSyncStatus>? StatusChanged;

    public Task InitializeAsync(CancellationToken cancellationToken = default) => _store.InitializeAsync(cancellationToken);

    public Task<ClientSyncResult> SyncAsync(CancellationToken cancellationToken = default)
        => RunAsync(rebase: false, cancellationToken);

    /// <summary>
    /// Sends what is queued, then downloads a fresh snapshot of the clinic's rows and resumes from
    /// its cursor.
    /// </summary>
    public Task<ClientSyncResult> RebaseAsync(CancellationToken cancellationToken = default)
        => RunAsync(rebase: true, cancellationToken);

    /// <summary>
    /// Reads the in-memory values first, then overrides them with the persisted checkpoint, so a
    /// stored LastSuccessAt wins and the memory value only fills a missing one. Store queries run
    /// outside the lock; phase, running flag and error are read under the lock at the end so they
    /// reflect the latest state.
    /// </summary>
    public async Task<ClientSyncStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        var scope = await TryGetScopeAsync(cancellationToken).ConfigureAwait(false);
        var pending = 0;
        var conflicts = 0;
        long cursor;
        DateTimeOffset? lastSuccessAt;
        lock (_statusLock)
        {
            cursor = _cursor;
            lastSuccessAt = _lastSuccessAt;
        }
        if (scope is not null)
        {
            pending = await _store.CountPendingAsync(scope.Value.Scope, cancellationToken).ConfigureAwait(false);
            conflicts = await _store.CountPendingConflictsAsync(scope.Value.Scope, cancellationToken).ConfigureAwait(false);
            if (await _store.GetCheckpointAsync(scope.Value.Scope, cancellationToken).ConfigureAwait(false) is { } checkpoint)
            {
                cursor = checkpoint.Cursor;
                lastSuccessAt = checkpoint.LastSuccessAt ?? lastSuccessAt;
            }
        }
        ClientSyncTelemetry.RecordStatus(cursor, pending, conflicts);
        lock (_statusLock)
        {
            return new ClientSyncStatus(_isRunning, _connectivity.IsOnline, _phase, _progress, cursor, pending, conflicts, lastSuccessAt, _lastError);
        }
    }

    public async Task<IReadOnlyList<SyncConflictRecord>> GetConflictsAsync(CancellationToken cancellationToken = default)
    {
        var scope = await TryGetScopeAsync(cancellationToken).ConfigureAwait(false);
        return scope is null
            ? Array.Empty<SyncConflictRecord>()
            : await _store.GetPendingConflictsAsync(scope.Value.Scope, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Queueing publishes status so listeners see the pending count rise; it does not start a sync.
    /// </summary>
    public async Task QueueMutationAsync(LocalSyncMutation mutation, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(mutation);
        var scope = await GetScopeAsync(cancellationToken).ConfigureAwait(false);
        await _store.EnqueueAsync(scope.Scope, mutation, cancellationToken).ConfigureAwait(false);
        await PublishStatusAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Puts the local values back on the row and queues them on top of the server version the
    /// conflict recorded, so the next sync sends them as a change to the server's row.
    /// </summary>
    public async Task KeepMineAsync(Guid conflictId, CancellationToken cancellationToken = default)
    {
        var scope = await GetScopeAsync(cancellationToken).ConfigureAwait(false);
        var conflict = await _store.GetConflictAsync(scope.Scope, conflictId, cancellationToken).ConfigureAwait(false)
                       ?? throw new InvalidOperationException("The sync conflict was not found.");
        // An already resolved conflict returns quietly, so a repeated call does not queue the
        // local values twice.
        if (conflict.Status != SyncConflictStatus.Pending)
            return;
        var payload = ParseJson(conflict.LocalPayloadJson);
        // The local values go through the same applier path as server rows, marked forced and
        // carrying the server's version; the cursor is 0 since the record comes from no journal
        // entry.
        await _applier.ApplyAsync(
            [new ServerSyncRecord(0, conflict.EntityType, conflict.EntityId, conflict.LocalOperation, conflict.ServerVersion, payload, ForceApply: true)],
            isSnapshot: false,
            cancellationToken).ConfigureAwait(false);
        // BaseVersion is the server version stored with the conflict, so the server receives an
        // edit on top of its current row instead of the stale base that conflicted.
        await _store.EnqueueAsync(
            scope.Scope,
            new LocalSyncMutation(conflict.EntityType, conflict.EntityId, conflict.LocalOperation, conflict.ServerVersion, payload),
            cancellationToken).ConfigureAwait(false);
        // The conflict is resolved only after both the apply and the enqueue succeed; if either
        // throws, it stays pending and can be tried again.
        await _store.ResolveConflictAsync(scope.Scope, conflictId, SyncConflictStatus.KeepMineQueued, cancellationToken).ConfigureAwait(false);
        await PublishStatusAsync().ConfigureAwait(false);
    }

    /// <summary>The server's row is already applied locally, so only the conflict is closed.</summary>
    public async Task KeepServerAsync(Guid conflictId, CancellationToken cancellationToken = default)
    {
        var scope = await GetScopeAsync(cancellationToken).ConfigureAwait(false);
        // The lookup only checks that the conflict exists; unlike KeepMineAsync, an already
        // resolved conflict is resolved again, with KeepServer.
        _ = await _store.GetConflictAsync(scope.Scope, conflictId, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The sync conflict was not found.");
        await _store.ResolveConflictAsync(scope.Scope, conflictId, SyncConflictStatus.KeepServer, cancellationToken).ConfigureAwait(false);
        await PublishStatusAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The cursor is read before the try so the failure results and the catch block can report it
    /// even when no checkpoint was loaded.
    /// </summary>
    private async Task<ClientSyncResult> RunAsync(bool rebase, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        var stopwatch = Stopwatch.StartNew();
        long cursor;
        lock (_statusLock) cursor = _cursor;
        try
        {
            var scope = await TryGetScopeAsync(cancellationToken).ConfigureAwait(false);
            if (scope is null)
                return ClientSyncResult.Failed(cursor, "No clinic is selected for sync.");
            var (profile, context, syncScope) = scope.Value;
            if (!_connectivity.IsOnline)
            {
                SetState(ClientSyncPhase.Offline, running: false);
                return ClientSyncResult.Failed(cursor, "The device is offline.");
            }

            // The previous error is cleared only once a run actually starts online.
            SetError(null);
            SetState(ClientSyncPhase.Uploading, running: true);
            // Activation is checked on every run before the checkpoint is read; if it throws, the
            // generic catch turns that into a failed result.
            await _activation.EnsureActivatedAsync(cancellationToken).ConfigureAwait(false);
            var checkpoint = await _store.GetCheckpointAsync(syncScope, cancellationToken).ConfigureAwait(false);
            cursor = checkpoint?.Cursor ?? 0;
            SetCursor(cursor);
            // Without a checkpoint this database never took a full copy, whatever the server
            // remembers about the device, so the first pass downloads a snapshot.
            var snapshotNeeded = checkpoint is null;

            var uploaded = 0;
            var downloaded = 0;
            var conflicts = 0;
            var rebased = false;
            var snapshotTaken = false;
            // Each iteration sends at most BatchSize mutations and pulls one page of changes. The
            // loop repeats while the server has more changes or a full batch was sent, since a
            // full batch may mean more mutations remain queued. Example: with BatchSize 100 and
            // 250 queued, batches carry 100, 100 and 50, and the loop ends after the third if
            // HasMore is false.
            while (true)
            {
                SetState(ClientSyncPhase.Uploading, running: true);
                var outcome = await SendBatchAsync(profile, context, syncScope, cursor, cancellationToken).ConfigureAwait(false);
                uploaded += outcome.Uploaded;
                conflicts += outcome.Conflicts;
                downloaded += outcome.Downloaded;

                // When the server demands a snapshot, SendBatchAsync has already skipped the pull,
                // so the snapshot supplies the rows; the loop then continues from UpperCursor, and
                // the next batch pulls changes after it.
                if (outcome.Response.SnapshotRequired || (snapshotNeeded && !snapshotTaken))
                {
                    // A second demand in one pass means the snapshot did not take; stop rather
                    // than loop.
                    if (snapshotTaken)
                        throw new InvalidOperationException("The server still requires a snapshot after one was applied.");
                    SetState(ClientSyncPhase.Downloading, running: true);
                    var snapshot = await DownloadSnapshotAsync(profile, context, syncScope, cancellationToken).ConfigureAwait(false);
                    cursor = snapshot.UpperCursor;
                    downloaded += snapshot.Downloaded;
                    snapshotTaken = true;
                    rebased = true;
                    continue;
                }

                cursor = outcome.Response.Cursor;
                SetCursor(cursor);
                // The reply does not say how far the server's journal reaches, so no lag is known.
                ClientSyncTelemetry.RecordBatchCompleted(outcome.Uploaded, outcome.Downloaded, outcome.Conflicts, cursor, 0);
                // Sent counts claimed rows, not accepted ones, so a full batch with every row
                // unanswered still causes another pass.
                if (!outcome.Response.HasMore && outcome.Sent < _options.BatchSize)
                    break;
            }

            // A rebase whose pass already took a snapshot skips this second download, so one run
            // downloads at most one snapshot.
            if (rebase && !snapshotTaken)
            {
                SetState(ClientSyncPhase.Rebasing, running: true);
                var snapshot = await DownloadSnapshotAsync(profile, context, syncScope, cancellationToken).ConfigureAwait(false);
                cursor = snapshot.UpperCursor;
                downloaded += snapshot.Downloaded;
                rebased = true;
            }

            var now = _timeProvider.GetUtcNow();
            // LastSuccessAt moves only on a completed run; cancellation and failures leave it
            // unchanged.
            lock (_statusLock) _lastSuccessAt = now;
            SetCursor(cursor);
            SetState(ClientSyncPhase.Idle, running: false);
            return new ClientSyncResult(true, uploaded, downloaded, conflicts, cursor, rebased);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only cancellation requested through this caller's token resets to Idle and rethrows;
            // any other cancellation, such as an HTTP timeout, falls to the next catch and counts
            // as offline.
            SetState(ClientSyncPhase.Idle, running: false);
            throw;
        }
        catch (Exception exception)
        {
            // Failures become a failed result instead of an exception, with the phase set to
            // Offline for network-type errors and Error otherwise.
            ClientSyncTelemetry.RecordError();
            SetError(exception.Message);
            SetState(IsOffline(exception) ? ClientSyncPhase.Offline : ClientSyncPhase.Error, running: false);
            return ClientSyncResult.Failed(cursor, exception.Message);
        }
        finally
        {
            if (rebase)
                ClientSyncTelemetry.RecordRebaseDuration(stopwatch.Elapsed);
            else
                ClientSyncTelemetry.RecordSyncDuration(stopwatch.Elapsed);
            // The gate is released before publishing, so a slow status handler does not hold up
            // the next run.
            _gate.Release();
            await PublishStatusAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sent is the number of outbox rows claimed and drives RunAsync's loop test; Uploaded counts
    /// only Applied or Duplicate answers.
    /// </summary>
    private sealed record BatchOutcome(SyncBatchResponse Response, int Sent, int Uploaded, int Conflicts, int Downloaded);

    private async Task<BatchOutcome> SendBatchAsync(
        ServerProfile profile,
        ClientSyncContext context,
        ClientSyncScope scope,
        long cursor,
        CancellationToken cancellationToken)
    {
        // Claims up to BatchSize rows; every claimed id ends up removed or marked failed, which is
        // why the catch below marks all of them when the send throws.
        var outbox = await _store.BeginAttemptAsync(scope, _options.BatchSize, cancellationToken).ConfigureAwait(false);
        var ids = outbox.Select(item => item.MutationId).ToList();
        // Rows with AttemptCount above 1 are counted as retries.
        ClientSyncTelemetry.RecordBatchStarted(outbox.Count, outbox.Count(item => item.AttemptCount > 1));
        var request = new SyncBatchRequest
        {
            DeviceId = context.DeviceId,
            Cursor = cursor,
            PageSize = _options.PageSize,
            Mutations = outbox.Select(ToMutation).ToList()
        };

        SyncBatchResponse response;
        try
        {
            response = await _transport.SendBatchAsync(profile, request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // CancellationToken.None lets the failure be recorded even when the send failed
            // because of cancellation.
            await _store.MarkAttemptFailedAsync(scope, ids, exception.Message, CancellationToken.None).ConfigureAwait(false);
            throw;
        }

        var byId = outbox.ToDictionary(item => item.MutationId);
        var done = new List<Guid>();
        var forced = new List<ServerSyncRecord>();
        var uploaded = 0;
        var conflicts = 0;
        foreach (var result in response.Results)
        {
            // Answers for mutations outside this batch are ignored and are neither counted nor
            // removed.
            if (!byId.TryGetValue(result.MutationId, out var mutation))
                continue;
            done.Add(result.MutationId);
            switch (result.Status)
            {
                case SyncMutationStatus.Applied:
                case SyncMutationStatus.Duplicate:
                    uploaded++;
                    break;
                // A rejected mutation is stored as a conflict just like a version conflict; the
                // server version falls back to result.Version when no server row came back, and
                // the server payload falls back to an empty object.
                case SyncMutationStatus.Conflict:
                case SyncMutationStatus.Rejected:
                    conflicts++;
                    await _store.AddConflictAsync(new SyncConflictRecord(
                        Guid.NewGuid(),
                        scope,
                        mutation.MutationId,
                        mutation.EntityType,
                        mutation.EntityId,
                        mutation.Operation,
                        mutation.BaseVersion,
                        result.ServerRecord?.Version ?? result.Version,
                        mutation.PayloadJson,
                        result.ServerRecord is { } serverRecord ? serverRecord.Payload.GetRawText() : "{}",
                        result.Error,
                        _timeProvider.GetUtcNow()), cancellationToken).ConfigureAwait(false);
                    if (result.ServerRecord is not null)
                        forced.Add(ToServerRecord(result.ServerRecord) with { ForceApply = true });
                    break;
            }
        }

        // Every answered mutation leaves the outbox whatever its status; a conflicting one
        // survives only as its conflict record.
        await _store.RemoveAsync(scope, done, cancellationToken).ConfigureAwait(false);
        // Mutations the server did not mention stay in the outbox with a failure note instead of
        // being removed.
        var unanswered = ids.Except(done).ToList();
        if (unanswered.Count > 0)
            await _store.MarkAttemptFailedAsync(scope, unanswered, "The server did not answer for this mutation.", cancellationToken).ConfigureAwait(false);

        // The server's row wins: it replaces the local one even if another local edit is queued.
        if (forced.Count > 0)
            await _applier.ApplyAsync(forced, isSnapshot: false, cancellationToken).ConfigureAwait(false);

        var downloaded = 0;
        // On SnapshotRequired, no changes are applied and the checkpoint does not move; RunAsync
        // fetches a snapshot next.
        if (!response.SnapshotRequired)
        {
            SetState(ClientSyncPhase.Downloading, running: true);
            // Changes for entities with a queued edit are filtered out, but downloaded still
            // counts every change the server sent.
            var changes = await WithoutQueuedAsync(scope, response.Changes.Select(ToServerRecord).ToList(), cancellationToken).ConfigureAwait(false);
            await _applier.ApplyAsync(changes, isSnapshot: false, cancellationToken).ConfigureAwait(false);
            downloaded = response.Changes.Count;
            // The checkpoint advances to the reply's cursor only after the changes are applied, so
            // a failure during apply pulls the same changes again next time.
            await _store.SaveCheckpointAsync(scope, response.Cursor, _timeProvider.GetUtcNow(), cancellationToken).ConfigureAwait(false);
        }
        return new BatchOutcome(response, outbox.Count, uploaded, conflicts, downloaded);
    }

    private async Task<(long UpperCursor, int Downloaded)> DownloadSnapshotAsync(
        ServerProfile profile,
        ClientSyncContext context,
        ClientSyncScope scope,
        CancellationToken cancellationToken)
    {
        // Describes the local seed rows; only the request for the first page carries this
        // description.
        var seedCatalog = await _applier.DescribeSeedCatalogAsync(cancellationToken).ConfigureAwait(false);
        string? continuationToken = null;
        var first = true;
        long upperCursor = 0;
        var downloaded = 0;
        SyncSnapshotPage page;
        do
        {
            page = await _transport.GetSnapshotPageAsync(
                       profile,
                       context.DeviceId,
                       continuationToken,
                       _options.SnapshotPageSize,
                       first ? seedCatalog : null,
                       cancellationToken).ConfigureAwait(false)
                   ?? throw new ClientSyncTransportException("The sync server returned an empty snapshot page.");
            // UpperCursor comes from the first page only, and the applier is told the snapshot has
            // begun before any record is applied.
            if (first)
            {
                upperCursor = page.UpperCursor;
                await _applier.BeginSnapshotAsync(upperCursor, cancellationToken).ConfigureAwait(false);
                first = false;
            }
            // Queued local edits are protected during snapshots as well, by the same filter used
            // for batch changes.
            var records = await WithoutQueuedAsync(scope, page.Records.Select(ToServerRecord).ToList(), cancellationToken).ConfigureAwait(false);
            await _applier.ApplyAsync(records, isSnapshot: true, cancellationToken).ConfigureAwait(false);
            downloaded += page.Records.Count;
            ClientSyncTelemetry.RecordSnapshotPage(page.Records.Count);
            // The loop ends when a page reports completion or returns no continuation token,
            // whichever comes first.
            continuationToken = page.ContinuationToken;
        }
        while (!page.IsComplete && !string.IsNullOrEmpty(continuationToken));

        // The checkpoint is saved only after CompleteSnapshotAsync, so an interrupted snapshot
        // leaves the previous checkpoint, or none, in place.
        await _applier.CompleteSnapshotAsync(upperCursor, cancellationToken).ConfigureAwait(false);
        // Batches resume after the snapshot's upper cursor.
        await _store.SaveCheckpointAsync(scope, upperCursor, _timeProvider.GetUtcNow(), cancellationToken).ConfigureAwait(false);
        SetCursor(upperCursor);
        return (upperCursor, downloaded);
    }

    /// <summary>
    /// Drops unforced server rows for entities that still have a queued local change; that change
    /// is sent next and either wins on the server or comes back as a forced conflict row.
    /// </summary>
    private async Task<IReadOnlyList<ServerSyncRecord>> WithoutQueuedAsync(
        ClientSyncScope scope,
        IReadOnlyList<ServerSyncRecord> records,
        CancellationToken cancellationToken)
    {
        if (records.Count == 0)
            return records;
        // int.MaxValue reads the whole outbox; both sides are upper-cased, so a queued "patient"
        // blocks a server row typed "Patient".
        var queued = (await _store.GetPendingAsync(scope, int.MaxValue, cancellationToken).ConfigureAwait(false))
            .Select(item => (item.EntityType.ToUpperInvariant(), item.EntityId))
            .ToHashSet();
        // With an empty outbox, the input list is returned unchanged.
        if (queued.Count == 0)
            return records;
        return records.Where(item => item.ForceApply || !queued.Contains((item.EntityType.ToUpperInvariant(), item.EntityId))).ToList();
    }

    private async Task<(ServerProfile Profile, ClientSyncContext Context, ClientSyncScope Scope)?> TryGetScopeAsync(CancellationToken cancellationToken)
    {
        // Returns null when either the profile or the clinic context is missing; Validate is
        // called on every lookup, including status reads.
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false);
        if (profile is null)
            return null;
        var context = await _contexts.GetCurrentAsync(cancellationToken).ConfigureAwait(false);
        if (context is null)
            return null;
        context.Validate();
        // Every store call in this class passes this pair of profile id and tenant id.
        return (profile, context, new ClientSyncScope(profile.Id, context.TenantId));
    }

    private async Task<(ServerProfile Profile, ClientSyncContext Context, ClientSyncScope Scope)> GetScopeAsync(CancellationToken cancellationToken)
        => await TryGetScopeAsync(cancellationToken).ConfigureAwait(false)
           ?? throw new InvalidOperationException("A server profile and a selected clinic are required for sync.");

    /// <summary>
    /// Each state change clears progress and fires a status publish without awaiting it;
    /// PublishStatusAsync catches its own errors, so the discarded task does not fault.
    /// </summary>
    private void SetState(ClientSyncPhase phase, bool running)
    {
        lock (_statusLock)
        {
            _phase = phase;
            _isRunning = running;
            _progress = null;
        }
        _ = PublishStatusAsync();
    }

    private void SetError(string? error)
    {
        lock (_statusLock) _lastError = error;
    }

    private void SetCursor(long cursor)
    {
        lock (_statusLock) _cursor = cursor;
    }

    /// <summary>
    /// The handler is copied first, so an unsubscribe between the null check and the call cannot
    /// cause a null invocation.
    /// </summary>
    private async Task PublishStatusAsync()
    {
        var handler = StatusChanged;
        if (handler is null)
            return;
        try
        {
            handler(this, await GetStatusAsync(CancellationToken.None).ConfigureAwait(false));
        }
        catch (Exception)
        {
            // A status read that fails (for example while the database is closing) only skips
            // this notification.
            ClientSyncTelemetry.RecordError();
        }
    }

    /// <summary>
    /// A null status code means no HTTP answer arrived; together with timeouts and gateway errors,
    /// such failures count as offline rather than as a sync error.
    /// </summary>
    private static bool IsOffline(Exception exception) =>
        exception is HttpRequestException { StatusCode: null or HttpStatusCode.RequestTimeout or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout }
        || exception is TaskCanceledException;

    /// <summary>
    /// Any local operation other than Delete is sent as Upsert.
    /// </summary>
    private static SyncMutationDto ToMutation(SyncOutboxRecord record) => new()
    {
        MutationId = record.MutationId,
        EntityType = record.EntityType,
        EntityId = record.EntityId,
        Operation = record.Operation == LocalSyncOperation.Delete ? SyncMutationOperation.Delete : SyncMutationOperation.Upsert,
        BaseVersion = record.BaseVersion,
        Payload = ParseJson(record.PayloadJson)
    };

    private static ServerSyncRecord ToServerRecord(SyncRecordDto record) => new(
        record.Cursor,
        record.EntityType,
        record.EntityId,
        record.Operation == SyncMutationOperation.Delete ? LocalSyncOperation.Delete : LocalSyncOperation.Upsert,
        record.Version,
        record.Payload,
        record.ForceApply);

    /// <summary>
    /// A blank payload becomes an empty object; Clone keeps the element usable after the document
    /// is disposed.
    /// </summary>
    private static JsonElement ParseJson(string json)
    {
        using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json);
        return document.RootElement.Clone();
    }
}
