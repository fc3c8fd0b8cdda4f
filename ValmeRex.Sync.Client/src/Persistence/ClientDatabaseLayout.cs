namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Where the client database lives. One file holds the clinic data and the sync metadata (outbox,
/// checkpoints, conflicts), so both can be written in one transaction.
/// </summary>
internal static class ClientDatabaseLayout
{
    public static string CurrentPath(ClientSyncOptions options) => options.MetadataDatabasePath;
}
