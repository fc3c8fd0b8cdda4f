/*
 * Marks a sync conflict as pending or settled one of two ways.
 */
namespace ValmeRex.Sync.Client.Persistence;

public enum SyncConflictStatus
{
    Pending,
    KeepServer,
    KeepMineQueued
}
