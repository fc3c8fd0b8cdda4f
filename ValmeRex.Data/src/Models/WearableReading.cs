/*
 * One reading from a wearable device, with numeric and raw values, a unit, optional bounds, a
 * status, three timestamps and JSON metadata.
 */
namespace ValmeRex.Data.Models;

public class WearableReading : BaseEntity
{
    public Guid WearableDeviceId { get; set; }
    public virtual WearableDevice WearableDevice { get; set; } = null!;
    /// <summary>
    /// PatientId is nullable here, even though the device itself has a required PatientId.
    /// </summary>
    public Guid? PatientId { get; set; }

    public string ReadingType { get; set; } = string.Empty;
    public string? MetricName { get; set; }
    public double Value { get; set; }
    public string RawValue { get; set; } = string.Empty;
    public string? Unit { get; set; }
    public double? LowerBound { get; set; }
    public double? UpperBound { get; set; }
    public WearableReadingStatus Status { get; set; }
    public DateTime RecordedAt { get; set; }
    public DateTime ReadingDate { get; set; }
    public DateTime SyncedAt { get; set; }
    public string? MetadataJson { get; set; }
}
