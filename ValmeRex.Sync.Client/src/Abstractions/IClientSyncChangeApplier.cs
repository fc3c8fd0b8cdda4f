using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Sync.Client.Abstractions;

/// <summary>
/// Writes complete authoritative rows received from the connected server into the
/// local operational store. Implementations must not create a local outbox
/// mutation or emit a sync notification.
/// </summary>
public interface IClientSyncChangeApplier
{
    /// <summary>
    /// Each record is a complete row from the server, so it stands for the whole local row rather
    /// than a partial update. isSnapshot separates snapshot pages, bracketed by BeginSnapshotAsync
    /// and CompleteSnapshotAsync, from incremental changes.
    /// </summary>
    Task ApplyAsync(
        IReadOnlyList<ServerSyncRecord> records,
        bool isSnapshot,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the beginning of a snapshot stream that ends at <paramref name="upperCursor"/>.
    /// The default implementation does nothing.
    /// </summary>
    Task BeginSnapshotAsync(long upperCursor, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Describes the seeding rows of the local data set before a snapshot replaces it.
    /// The default implementation returns null.
    /// </summary>
    Task<SyncSeedCatalog> DescribeSeedCatalogAsync(
        CancellationToken cancellationToken = default)
        => Task.FromResult<SyncSeedCatalog>(null!);

    /// <summary>
    /// Marks the end of a snapshot stream that ends at <paramref name="upperCursor"/>.
    /// The default implementation does nothing.
    /// </summary>
    Task CompleteSnapshotAsync(
        long upperCursor,
        CancellationToken cancellationToken = default)
        => Task.CompletedTask;
}
