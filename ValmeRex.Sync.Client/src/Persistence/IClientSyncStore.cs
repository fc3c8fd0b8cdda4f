/*
 * Local sync storage holding three kinds of state: a checkpoint cursor, an outbox of queued
 * mutations and a list of conflicts. Apart from InitializeAsync and AddConflictAsync, every method
 * is keyed by a ClientSyncScope. Outbox entries are looked up, started as an attempt, removed or
 * marked failed by mutation id.
 */
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Persistence;

public interface IClientSyncStore
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task<SyncCheckpointRecord?> GetCheckpointAsync(
        ClientSyncScope scope,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Saves the cursor together with the time of the successful sync it came from.
    /// </summary>
    Task SaveCheckpointAsync(
        ClientSyncScope scope,
        long cursor,
        DateTimeOffset successfulAt,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SyncOutboxRecord>> GetPendingAsync(
        ClientSyncScope scope,
        int limit,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Has the same parameters and return type as GetPendingAsync; the name marks the start of an
    /// upload attempt, so choose between them by what the implementation does.
    /// </summary>
    Task<IReadOnlyList<SyncOutboxRecord>> BeginAttemptAsync(
        ClientSyncScope scope,
        int limit,
        CancellationToken cancellationToken = default);
    Task<int> CountPendingAsync(
        ClientSyncScope scope,
        CancellationToken cancellationToken = default);
    Task EnqueueAsync(
        ClientSyncScope scope,
        LocalSyncMutation mutation,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Ids come as a read-only collection, so one call can cover a whole batch.
    /// </summary>
    Task RemoveAsync(
        ClientSyncScope scope,
        IReadOnlyCollection<Guid> mutationIds,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// The error text is nullable, so a failed attempt can be recorded without a message.
    /// </summary>
    Task MarkAttemptFailedAsync(
        ClientSyncScope scope,
        IReadOnlyCollection<Guid> mutationIds,
        string? error,
        CancellationToken cancellationToken = default);
    Task AddConflictAsync(
        SyncConflictRecord conflict,
        CancellationToken cancellationToken = default);
    Task<SyncConflictRecord?> GetConflictAsync(
        ClientSyncScope scope,
        Guid conflictId,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SyncConflictRecord>> GetPendingConflictsAsync(
        ClientSyncScope scope,
        CancellationToken cancellationToken = default);
    Task<int> CountPendingConflictsAsync(
        ClientSyncScope scope,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Sets the conflict to one of the SyncConflictStatus values.
    /// </summary>
    Task ResolveConflictAsync(
        ClientSyncScope scope,
        Guid conflictId,
        SyncConflictStatus status,
        CancellationToken cancellationToken = default);
}
