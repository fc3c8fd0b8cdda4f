namespace ValmeRex.Services.DTOs;

/// <summary>
/// What the server remembers of one device's legacy syncs.
/// </summary>
public class DeviceSyncState
{
    public string DeviceId { get; set; } = string.Empty;
    public DateTime LastSyncTime { get; set; }
    public int TotalSyncs { get; set; }
    public int ConflictsResolved { get; set; }
}
