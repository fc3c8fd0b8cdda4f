using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// A local change the server did not take (server-wins conflict or rejection). The server's row
/// is already applied locally; LocalPayloadJson keeps the device's values so the user can queue
/// them again (keep mine) on top of ServerVersion.
/// </summary>
public sealed record SyncConflictRecord(
    Guid Id,
    ClientSyncScope Scope,
    Guid MutationId,
    string EntityType,
    Guid EntityId,
    LocalSyncOperation LocalOperation,
    int ClientBaseVersion,
    int ServerVersion,
    string LocalPayloadJson,
    string AuthoritativePayloadJson,
    string? Reason,
    DateTimeOffset CreatedAt,
    SyncConflictStatus Status = SyncConflictStatus.Pending);
