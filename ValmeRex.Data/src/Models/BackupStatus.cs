/*
 * States a backup can be in, from in progress through verified or deleted.
 */
namespace ValmeRex.Data.Models;

public enum BackupStatus
{
    InProgress,
    Completed,
    Failed,
    Verified,
    Deleted,
}
