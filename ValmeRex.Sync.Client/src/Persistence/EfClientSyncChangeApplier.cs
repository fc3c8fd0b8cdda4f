using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Writes authoritative server rows into the local ClientDbContext. Each call runs in its own
/// scope and transaction, inside an authoritative apply (versions, timestamps and tenants are kept
/// exactly as the server sent them) and with outbox capture suppressed. An older version than the
/// local row is skipped unless the record is forced (a conflict or rejection rebase).
/// </summary>
public sealed class EfClientSyncChangeApplier : IClientSyncChangeApplier
{
    private const int LoadChunkSize = 500;

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IClientOutboxSuppression _suppression;

    public EfClientSyncChangeApplier(IServiceScopeFactory scopeFactory, IClientOutboxSuppression suppression)
    {
        _scopeFactory = scopeFactory;
        _suppression = suppression;
    }

    public async Task ApplyAsync(
        IReadOnlyList<ServerSyncRecord> records,
        bool isSnapshot,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(records);
        if (records.Count == 0)
            return;

        await using var scope = _scopeFactory.CreateAsyncScope();
        var context = scope.ServiceProvider.GetRequiredService<ClientDbContext>();
        using var suppressed = _suppression.Suppress();
        using var authoritative = context.BeginAuthoritativeSyncApply();

        await context.Database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var connection = context.Database.GetDbConnection();
        // The server already enforced its foreign keys; a page may hold a row before the row it
        // points at (or one of a type the device does not cache), so they are not checked here.
        // SQLite ignores this pragma inside a transaction, so it is set before one starts.
        await ExecuteAsync(connection, "PRAGMA foreign_keys = OFF;", cancellationToken).ConfigureAwait(false);
        try
        {
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            var known = new List<(ServerSyncRecord Record, ClientSyncEntityDescriptor Descriptor)>(records.Count);
            foreach (var record in records)
                if (ClientSyncEntityCatalog.TryGet(record.EntityType, out var descriptor))
                    known.Add((record, descriptor));

            var local = new Dictionary<(Type, Guid), BaseEntity>();
            foreach (var group in known.GroupBy(item => item.Descriptor))
            {
                var ids = group.Select(item => item.Record.EntityId).Distinct().ToList();
                foreach (var chunk in ids.Chunk(LoadChunkSize))
                    foreach (var entity in await group.Key.FindManyAsync(context, chunk, cancellationToken).ConfigureAwait(false))
                        local[(group.Key.ClrType, entity.Id)] = entity;
            }

            foreach (var (record, descriptor) in known)
            {
                var key = (descriptor.ClrType, record.EntityId);
                local.TryGetValue(key, out var entity);
                if (entity is not null && !record.ForceApply && record.Version < entity.Version)
                    continue;
                if (entity is null)
                {
                    // A tombstone for a row this device never had needs no local row.
                    if (record.Operation == LocalSyncOperation.Delete)
                        continue;
                    entity = (BaseEntity)Activator.CreateInstance(descriptor.ClrType)!;
                    Populate(context, descriptor.ClrType, entity, record.Payload, isNew: true);
                    entity.Id = record.EntityId;
                    entity.Version = record.Version;
                    entity.IsDeleted = false;
                    context.Add(entity);
                    local[key] = entity;
                }
                else
                {
                    Populate(context, descriptor.ClrType, entity, record.Payload, isNew: false);
                    entity.Version = record.Version;
                    entity.IsDeleted = record.Operation == LocalSyncOperation.Delete;
                }
            }

            await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            await ExecuteAsync(connection, "PRAGMA foreign_keys = ON;", CancellationToken.None).ConfigureAwait(false);
            await context.Database.CloseConnectionAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The global (tenant-less) medication rows this device holds, so the server's snapshot does not
    /// send its unmodified seed rows again.
    /// </summary>
    public async Task<SyncSeedCatalog> DescribeSeedCatalogAsync(CancellationToken cancellationToken = default)
    {
        await using var scope = _scopeFactory.CreateAsyncScope();
        var context = scope.ServiceProvider.GetRequiredService<ClientDbContext>();
        var ids = await context.Set<Medication>().IgnoreQueryFilters().AsNoTracking()
            .Where(item => item.TenantId == null)
            .Select(item => item.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        return new SyncSeedCatalog { MedicationIds = ids };
    }

    /// <summary>
    /// Copies every mapped scalar the payload carries. The key is set only on a new row.
    /// </summary>
    private static void Populate(ClientDbContext context, Type clrType, BaseEntity entity, JsonElement payload, bool isNew)
    {
        if (payload.ValueKind != JsonValueKind.Object)
            return;
        var values = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in payload.EnumerateObject())
            values[item.Name] = item.Value;

        var entityType = context.Model.FindEntityType(clrType)
            ?? throw new InvalidOperationException("EF metadata for " + clrType.Name + " is unavailable.");
        foreach (var property in entityType.GetProperties())
        {
            if (property.PropertyInfo is not { CanWrite: true } propertyInfo || (!isNew && property.IsPrimaryKey()))
                continue;
            if (!values.TryGetValue(property.Name, out var value))
                continue;
            propertyInfo.SetValue(entity, value.Deserialize(propertyInfo.PropertyType, JsonOptions));
        }
    }

    private static async Task ExecuteAsync(DbConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
