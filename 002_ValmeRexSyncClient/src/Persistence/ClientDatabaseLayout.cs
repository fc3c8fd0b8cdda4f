namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Where the client database lives. Clinic data and sync metadata share the one file that
/// ClientSyncOptions.MetadataDatabasePath names.
/// </summary>
public static class ClientDatabaseLayout
{
    public static string CurrentPath(ClientSyncOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Validate rejects a missing or relative path before it is resolved.
        options.Validate();
        return Path.GetFullPath(options.MetadataDatabasePath);
    }
}
