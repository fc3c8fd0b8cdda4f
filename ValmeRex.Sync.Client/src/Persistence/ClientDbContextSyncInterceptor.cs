/*
 * Turns each saved insert, update or delete of a client-writable entity into an outbox mutation
 * written on the same connection and transaction as the save. The Saving hooks call CaptureAsync,
 * which collects the mutations, makes sure a transaction is open and records a CaptureState for
 * that context. The Saved, Failed and Canceled hooks call CompleteAsync, which commits or rolls
 * back only a transaction opened here and drops the state. Sync and async hooks share these two
 * methods, so both save paths behave alike.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Storage;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Records every saved change of a catalog-writable entity of the ClientDbContext as an outbox
/// mutation in the same transaction as the change. When the caller has no transaction open, one is
/// started before the save and committed after it, so the row and its outbox entry land together
/// or not at all. Nothing is captured while outbox capture is suppressed (authoritative applies).
/// </summary>
public sealed class ClientDbContextSyncInterceptor : SaveChangesInterceptor
{
    /// <summary>
    /// Shared by every serialization. The web naming policy does not rename dictionary keys, so
    /// payload keys keep the declared property names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly IClientMutationCapture _capture;
    private readonly IClientOutboxSuppression _suppression;
    private readonly IServerProfileStore _profiles;
    /// <summary>
    /// Carries the state of each context from its Saving hook to its Saved, Failed or Canceled
    /// hook. Keying by context keeps contexts that share this interceptor apart, and an entry does
    /// not keep a discarded context alive.
    /// </summary>
    private readonly ConditionalWeakTable<Microsoft.EntityFrameworkCore.DbContext, CaptureState> _states = new();

    public ClientDbContextSyncInterceptor(
        IClientMutationCapture capture,
        IClientOutboxSuppression suppression,
        IServerProfileStore profiles)
    {
        _capture = capture;
        _suppression = suppression;
        _profiles = profiles;
    }

    /// <summary>Raised after a save that captured at least one mutation has completed.</summary>
    public event EventHandler? MutationsCaptured;

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        // Blocks on the async capture so a synchronous SaveChanges writes its outbox rows the same
        // way before the save runs.
        CaptureAsync(eventData.Context, CancellationToken.None).GetAwaiter().GetResult();
        return result;
    }

    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        await CaptureAsync(eventData.Context, cancellationToken).ConfigureAwait(false);
        return result;
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        // Commits only when this save captured something; otherwise CompleteAsync finds no state
        // and returns.
        CompleteAsync(eventData.Context, commit: true, CancellationToken.None).GetAwaiter().GetResult();
        return result;
    }

    public override async ValueTask<int> SavedChangesAsync(
        SaveChangesCompletedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        await CompleteAsync(eventData.Context, commit: true, cancellationToken).ConfigureAwait(false);
        return result;
    }

    public override void SaveChangesFailed(DbContextErrorEventData eventData)
        => CompleteAsync(eventData.Context, commit: false, CancellationToken.None).GetAwaiter().GetResult();

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
        => CompleteAsync(eventData.Context, commit: false, CancellationToken.None);

    public override void SaveChangesCanceled(DbContextEventData eventData)
        => CompleteAsync(eventData.Context, commit: false, CancellationToken.None).GetAwaiter().GetResult();

    public override Task SaveChangesCanceledAsync(DbContextEventData eventData, CancellationToken cancellationToken = default)
        => CompleteAsync(eventData.Context, commit: false, CancellationToken.None);

    private async Task CaptureAsync(Microsoft.EntityFrameworkCore.DbContext? context, CancellationToken cancellationToken)
    {
        // Other context types, and saves made while capture is suppressed, go through with no
        // outbox rows and no transaction started here.
        if (context is not ClientDbContext client || _suppression.IsSuppressed)
            return;

        var mutations = new List<(Guid TenantId, LocalSyncMutation Mutation)>();
        foreach (var entry in client.ChangeTracker.Entries())
        {
            // Skipped: unchanged or detached rows, entities not derived from BaseEntity, types
            // absent from the catalog or not writable, and rows with no tenant.
            if (entry.State is not (EntityState.Added or EntityState.Modified or EntityState.Deleted) ||
                entry.Entity is not BaseEntity entity ||
                !ClientSyncEntityCatalog.TryGet(entry.Metadata.ClrType, out var descriptor) ||
                !descriptor.Writable ||
                entity.TenantId is not { } tenantId)
            {
                continue;
            }

            // The local version is never raised on the client, so the loaded version is the
            // server version this change was made on. A new row has no server ancestor.
            var baseVersion = entry.State == EntityState.Added
                ? 0
                : entry.OriginalValues.GetValue<int>(nameof(BaseEntity.Version));
            // A soft delete saved as a modification is also sent as Delete, because IsDeleted is
            // checked as well as the entry state.
            var operation = entry.State == EntityState.Deleted || entity.IsDeleted
                ? LocalSyncOperation.Delete
                : LocalSyncOperation.Upsert;
            mutations.Add((tenantId, new LocalSyncMutation(descriptor.Name, entity.Id, operation, baseVersion, SerializeScalars(entry))));
        }
        if (mutations.Count == 0)
            return;

        // Without a server profile there is nothing to sync with, so nothing is queued.
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false);
        if (profile is null)
            return;

        // Opening the connection first keeps it open through the save, so the outbox writes and
        // the entity writes share one connection and transaction.
        await client.Database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Only a transaction started here is owned; when the caller already has one, the state
        // holds null and committing stays with the caller.
        var state = new CaptureState(client.Database.CurrentTransaction is null
            ? await client.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false)
            : null);
        _states.AddOrUpdate(client, state);
        try
        {
            var connection = client.Database.GetDbConnection();
            // Both branches above leave a current transaction, so the null-forgiving access holds.
            var transaction = client.Database.CurrentTransaction!.GetDbTransaction();
            foreach (var (tenantId, mutation) in mutations)
            {
                await _capture.CaptureAsync(connection, transaction, new ClientSyncScope(profile.Id, tenantId), mutation, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        catch
        {
            // A failed outbox write rolls back an owned transaction and removes the state, then
            // rethrows so the save does not go ahead; any later failure hook finds no state and
            // does nothing.
            await CompleteAsync(client, commit: false, CancellationToken.None).ConfigureAwait(false);
            throw;
        }
    }

    private async Task CompleteAsync(Microsoft.EntityFrameworkCore.DbContext? context, bool commit, CancellationToken cancellationToken)
    {
        // No state means nothing was captured for this save, so there is nothing to commit and no
        // event to raise.
        if (context is null || !_states.TryGetValue(context, out var state))
            return;
        _states.Remove(context);
        if (state.OwnedTransaction is { } transaction)
        {
            try
            {
                // Rollback ignores the caller's token so that a cancelled save still undoes its
                // transaction.
                if (commit)
                    await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                else
                    await transaction.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                await transaction.DisposeAsync().ConfigureAwait(false);
            }
        }
        // Raised after a successful save whether or not this class owned the transaction.
        if (commit)
            MutationsCaptured?.Invoke(this, EventArgs.Empty);
    }

    private static JsonElement SerializeScalars(EntityEntry entry)
    {
        // Same shape as the server journal: declared property names, enums as strings.
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        // Only properties backed by a CLR property are written, so shadow properties are left out;
        // values are read from the entity object as it is at save time.
        foreach (var property in entry.Metadata.GetProperties())
            if (property.PropertyInfo is not null)
                values[property.Name] = property.PropertyInfo.GetValue(entry.Entity);
        return JsonSerializer.SerializeToElement(values, JsonOptions);
    }

    private sealed class CaptureState(IDbContextTransaction? ownedTransaction)
    {
        public IDbContextTransaction? OwnedTransaction { get; } = ownedTransaction;
    }
}
