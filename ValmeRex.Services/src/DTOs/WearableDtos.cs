/*
 * Defines the shapes for wearable devices and their readings: a device view that embeds a list of
 * recent readings, a reading view, and separate input shapes for registering a device and posting
 * a reading. Several properties are aliases that read and write one backing property, so two JSON
 * names map to the same value.
 */
namespace ValmeRex.Services.DTOs;

public class WearableDeviceDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    // Device identity.
    public string DeviceName { get; set; } = string.Empty;
    public string? Manufacturer { get; set; }

    // Free-form serial number.
    public string? SerialNumber { get; set; }

    public string DeviceType { get; set; } = string.Empty;
    public bool IsActive { get; set; }

    // Alias of LastSyncDate.
    public DateTime? LastSyncAt { get => LastSyncDate; set => LastSyncDate = value; }
    /// <summary>
    /// LastSyncAt and this property share one value. If a payload sets both, whichever is assigned
    /// later wins.
    /// </summary>
    public DateTime? LastSyncDate { get; set; }

    public List<WearableReadingDto> RecentReadings { get; set; } = new();
}

public class WearableReadingDto
{
    public Guid Id { get; set; }
    public Guid WearableDeviceId { get; set; }
    public string? DeviceName { get; set; }
    public Guid? PatientId { get; set; }
    // The displayed metric.
    public string ReadingType { get; set; } = string.Empty;
    /// <summary>
    /// Assigning null here is ignored, so ReadingType keeps its previous value (empty by default)
    /// rather than becoming null.
    /// </summary>
    public string MetricName { get => ReadingType; set { if (value != null) ReadingType = value; } }

    public double Value { get; set; }

    public string? Unit { get; set; }
    /// <summary>
    /// Writing ReadingDate overwrites this value, because that alias has no storage of its own.
    /// </summary>
    public DateTime RecordedAt { get; set; }

    // Old client field, derived from RecordedAt.
    // Kept so existing consumers keep resolving.
    public DateTime ReadingDate { get => RecordedAt; set => RecordedAt = value; }

    public DateTime SyncedAt { get; set; }
    public Data.Models.WearableReadingStatus Status { get; set; }

    public double? LowerBound { get; set; }
    public double? UpperBound { get; set; }
}

public class WearableDeviceCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public string DeviceName { get; set; } = string.Empty;
    public string DeviceType { get; set; } = string.Empty;
    public string? Manufacturer { get; set; }
    public string? SerialNumber { get; set; }
}

/// <summary>
/// A reading outside LowerBound..UpperBound is stored as Abnormal.
/// </summary>
public class WearableReadingCreateDto
{
    public Guid WearableDeviceId { get; set; }
    /// <summary>
    /// The input carries no timestamp, status or device name; only the view shape has those.
    /// </summary>
    public string MetricName { get; set; } = string.Empty;
    public double Value { get; set; }
    public string? Unit { get; set; }
    public double? LowerBound { get; set; }
    public double? UpperBound { get; set; }
}
