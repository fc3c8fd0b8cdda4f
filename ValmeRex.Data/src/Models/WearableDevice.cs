/*
 * A patient's wearable device with its type, maker, serial and device id, JSON connection settings
 * and its readings. IsActive starts true.
 */
namespace ValmeRex.Data.Models;

public class WearableDevice : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    public string DeviceName { get; set; } = string.Empty;
    public string DeviceType { get; set; } = string.Empty;
    public string? Manufacturer { get; set; }
    public string? SerialNumber { get; set; }
    public string? DeviceId { get; set; }
    public string? ConnectionSettingsJson { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// LastSyncDate and LastSyncAt are two separate nullable fields, and nothing here keeps them in
    /// step.
    /// </summary>
    public DateTime? LastSyncDate { get; set; }
    public DateTime? LastSyncAt { get; set; }

    public virtual ICollection<WearableReading> Readings { get; set; } = new List<WearableReading>();
}
