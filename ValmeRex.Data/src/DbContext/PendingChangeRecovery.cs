/*
 * Rolls tracked entities back in memory to the state they were in when loaded or last saved,
 * without touching the database.
 */
namespace ValmeRex.Data.DbContext;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

internal static class PendingChangeRecovery
{
    /// <summary>
    /// Removes uncommitted changes without setting properties to null.
    /// </summary>
    public static void DiscardPendingChanges(this ChangeTracker changeTracker)
    {
        // ToList snapshots the entries first, because detaching entries or changing their state
        // alters the tracker's collection during the loop.
        foreach (var entry in changeTracker.Entries().ToList())
        {
            switch (entry.State)
            {
                case EntityState.Added:
                    // Added entities have no stored original to return to, so they are detached
                    // and stop being tracked.
                    entry.State = EntityState.Detached;
                    break;
                case EntityState.Deleted:
                case EntityState.Modified:
                    // Copying OriginalValues over CurrentValues undoes edits property by property,
                    // instead of nulling anything. The entry then becomes Unchanged, which also
                    // cancels a pending delete.
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                    break;
                case EntityState.Detached:
                case EntityState.Unchanged:
                    break;
            }
        }
    }
}
