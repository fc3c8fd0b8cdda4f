using System.Data.Common;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Data.Sqlite;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Records a local mutation in the outbox on the caller's SQLite connection and transaction, so
/// the outbox row commits or rolls back together with the change it describes.
/// </summary>
public sealed class ClientMutationCapture : IClientMutationCapture
{
    private readonly SqliteClientSyncStore _store;

    public ClientMutationCapture(SqliteClientSyncStore store)
    {
        _store = store;
    }

    public Task CaptureAsync(
        DbConnection connection,
        DbTransaction transaction,
        ClientSyncScope scope,
        LocalSyncMutation mutation,
        CancellationToken cancellationToken = default)
    {
        if (connection is not SqliteConnection sqliteConnection || transaction is not SqliteTransaction sqliteTransaction)
            throw new InvalidOperationException("Outbox capture requires the client's SQLite connection and transaction.");
        return _store.EnqueueWithinTransactionAsync(sqliteConnection, sqliteTransaction, scope, mutation, cancellationToken);
    }
}
