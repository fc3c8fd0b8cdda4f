/*
 * Kinds of backup, covering both its scope and whether it was manual or scheduled.
 */
namespace ValmeRex.Data.Models;

public enum BackupType
{
    Full,
    Incremental,
    Differential,
    Manual,
    Scheduled,
}
