/*
 * Records, per scope, the highest sync-change cursor that has been purged from the journal. A null
 * tenant maps to the global scope, and each tenant has its own scope. CleanupExpiredChangesAsync
 * first raises these floors from the expired changes and saves them, then deletes those changes.
 * On relational providers with no open transaction, all of this runs in one serializable
 * transaction. GetRelevantDeletedThroughCursorAsync reads the floor that applies to one tenant,
 * and GetUpperCursorAsync combines the newest retained cursor with the highest floor.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

public static class SyncJournalRetentionStore
{
    public const string GlobalScopeKey = "global";

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so a tenant always maps to the same key
    /// string.
    /// </summary>
    public static string TenantScopeKey(Guid tenantId) => $"tenant:{tenantId:N}";

    public static async Task<long> GetRelevantDeletedThroughCursorAsync(
        ClinicDbContext context,
        Guid tenantId,
        CancellationToken cancellationToken = default)
    {
        // Both the global floor and the tenant's floor apply, so the larger wins. For example,
        // global 40 and tenant 75 give 75. The long? cast makes MaxAsync yield null rather than
        // throw when no row matches, and that becomes 0.
        var tenantScopeKey = TenantScopeKey(tenantId);
        return await context.SyncJournalRetentionFloors
            .AsNoTracking()
            .Where(item => item.ScopeKey == GlobalScopeKey || item.ScopeKey == tenantScopeKey)
            .Select(item => (long?)item.DeletedThroughCursor)
            .MaxAsync(cancellationToken) ?? 0;
    }

    public static async Task<long> GetUpperCursorAsync(
        ClinicDbContext context,
        CancellationToken cancellationToken = default)
    {
        var retainedUpper = await context.SyncChanges
            .AsNoTracking()
            .Select(item => (long?)item.Cursor)
            .MaxAsync(cancellationToken) ?? 0;
        // Floors can exceed every retained cursor. If changes through 90 were all deleted,
        // retained is 0, deleted is 90, and the result is 90.
        var deletedUpper = await context.SyncJournalRetentionFloors
            .AsNoTracking()
            .Select(item => (long?)item.DeletedThroughCursor)
            .MaxAsync(cancellationToken) ?? 0;
        return Math.Max(retainedUpper, deletedUpper);
    }

    public static async Task<int> CleanupExpiredChangesAsync(
        ClinicDbContext context,
        DateTime cutoffUtc,
        CancellationToken cancellationToken = default)
    {
        // Without a relational provider or with an ambient transaction, transaction stays null and
        // commit or rollback is left to the surrounding context.
        await using var transaction = context.Database.IsRelational() && context.Database.CurrentTransaction is null
            ? await context.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable, cancellationToken)
            : null;
        try
        {
            // Rows with a null TenantId form their own group, which later maps to the global scope
            // key.
            var deletedGroups = await context.SyncChanges
                .AsNoTracking()
                .Where(item => item.OccurredAtUtc < cutoffUtc)
                .GroupBy(item => item.TenantId)
                .Select(group => new
                {
                    TenantId = group.Key,
                    DeletedThroughCursor = group.Max(item => item.Cursor),
                })
                .ToListAsync(cancellationToken);

            // Commits the otherwise empty transaction so it is not disposed uncommitted.
            if (deletedGroups.Count == 0)
            {
                if (transaction is not null)
                    await transaction.CommitAsync(cancellationToken);
                return 0;
            }

            var scopeKeys = deletedGroups
                .Select(item => ScopeKey(item.TenantId))
                .ToList();
            // These floor rows are tracked, so edits in the loop are persisted by
            // SaveChangesAsync.
            var existingScopes = await context.SyncJournalRetentionFloors
                .Where(item => scopeKeys.Contains(item.ScopeKey))
                .ToDictionaryAsync(
                    item => item.ScopeKey,
                    StringComparer.Ordinal,
                    cancellationToken);
            var floorUpdatedAtUtc = DateTime.UtcNow;
            foreach (var group in deletedGroups)
            {
                var scopeKey = ScopeKey(group.TenantId);
                if (!existingScopes.TryGetValue(scopeKey, out var floor))
                {
                    floor = new SyncJournalRetentionFloorRecord
                    {
                        ScopeKey = scopeKey,
                        TenantId = group.TenantId,
                        DeletedThroughCursor = group.DeletedThroughCursor,
                        UpdatedAtUtc = floorUpdatedAtUtc,
                    };
                    context.SyncJournalRetentionFloors.Add(floor);
                    existingScopes.Add(scopeKey, floor);
                    continue;
                }

                // Floors only move upward. For example, an existing 120 with a group maximum of
                // 100 is left unchanged.
                if (group.DeletedThroughCursor <= floor.DeletedThroughCursor)
                    continue;

                floor.DeletedThroughCursor = group.DeletedThroughCursor;
                floor.UpdatedAtUtc = floorUpdatedAtUtc;
            }

            // Floors are saved before any change row is removed, so within the transaction no
            // deletion happens without its floor being recorded.
            await context.SaveChangesAsync(cancellationToken);

            int deleted;
            if (context.Database.IsRelational())
            {
                // Uses the same cutoff predicate as the grouping query, deleting in one statement
                // without loading rows.
                deleted = await context.SyncChanges
                    .Where(item => item.OccurredAtUtc < cutoffUtc)
                    .ExecuteDeleteAsync(cancellationToken);
            }
            else
            {
                // The fallback loads the expired rows and removes them through the change tracker
                // instead.
                var expired = await context.SyncChanges
                    .Where(item => item.OccurredAtUtc < cutoffUtc)
                    .ToListAsync(cancellationToken);
                deleted = expired.Count;
                context.SyncChanges.RemoveRange(expired);
                await context.SaveChangesAsync(cancellationToken);
            }
            if (transaction is not null)
                await transaction.CommitAsync(cancellationToken);
            return deleted;
        }
        catch
        {
            // CancellationToken.None lets the rollback run even when the failure was a
            // cancellation, and the original exception is then rethrown.
            if (transaction is not null)
                await transaction.RollbackAsync(CancellationToken.None);
            throw;
        }
    }

    private static string ScopeKey(Guid? tenantId) =>
        tenantId is null ? GlobalScopeKey : TenantScopeKey(tenantId.Value);
}
