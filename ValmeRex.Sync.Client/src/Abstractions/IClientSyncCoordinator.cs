/*
 * The surface the app uses to start sync, run or rebase a sync, read status and conflicts, queue
 * local mutations and settle conflicts. StatusChanged raises the same ClientSyncStatus type that
 * GetStatusAsync returns.
 */
using ValmeRex.Sync.Client.Persistence;

namespace ValmeRex.Sync.Client.Abstractions;

public interface IClientSyncCoordinator
{
    event EventHandler<ClientSyncStatus>? StatusChanged;
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task<ClientSyncResult> SyncAsync(CancellationToken cancellationToken = default);
    Task<ClientSyncResult> RebaseAsync(CancellationToken cancellationToken = default);
    Task<ClientSyncStatus> GetStatusAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SyncConflictRecord>> GetConflictsAsync(
        CancellationToken cancellationToken = default);
    Task QueueMutationAsync(
        LocalSyncMutation mutation,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Both resolution calls pick a conflict by Guid; their names line up with the KeepMineQueued
    /// and KeepServer conflict statuses.
    /// </summary>
    Task KeepMineAsync(Guid conflictId, CancellationToken cancellationToken = default);
    Task KeepServerAsync(Guid conflictId, CancellationToken cancellationToken = default);
}
