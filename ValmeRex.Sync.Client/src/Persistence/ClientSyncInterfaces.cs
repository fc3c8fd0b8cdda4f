using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Identifies one local login scoped to one server profile and tenant at a time.
/// </summary>
public sealed record ClientSyncScope(string ServerProfileId, Guid TenantId);

/// <summary>
/// Represents one locally recorded mutation waiting to be pushed to or reconciled with the server.
/// </summary>
public sealed record SyncOutboxRecord(
    Guid MutationId,
    ClientSyncScope Scope,
    string EntityType,
    Guid EntityId,
    LocalSyncOperation Operation,
    int BaseVersion,
    string PayloadJson,
    DateTimeOffset CreatedAt,
    DateTimeOffset ModifiedAt,
    int AttemptCount,
    string? LastError);

/// <summary>
/// Stores the pull checkpoint for one tenant-scoped sync session.
/// </summary>
public sealed record SyncCheckpointRecord(
    ClientSyncScope Scope,
    long Cursor,
    DateTimeOffset? LastSuccessAt);

/// <summary>
/// Describes how one synced entity type should be discovered locally and written back from a pull response.
/// </summary>
internal sealed record ClientSyncEntityDescriptor(
    string Name,
    Type ClrType,
    bool Writable,
    bool AllowGlobal,
    Func<ClientDbContext, IReadOnlyCollection<Guid>, CancellationToken, Task<IReadOnlyList<BaseEntity>>> FindManyAsync,
    Func<ClientDbContext, Guid, DateTime, CancellationToken, Task<IReadOnlyList<BaseEntity>>> LoadChangedAsync);
