namespace ValmeRex.Data.Models;

/// <summary>
/// One row per synchronising device: when it last synced and its running totals.
/// </summary>
public class DeviceSyncStateRecord : BaseEntity
{
    public string DeviceId { get; set; }
    public DateTime LastSyncTime { get; set; }
    public int TotalSyncs { get; set; }
    public int ConflictsResolved { get; set; }
    public bool SyncV2SnapshotCompleted { get; set; }
}
