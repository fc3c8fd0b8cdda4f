/*
 * Read shape of a device implanted in a patient, with identifying numbers, an enum Status from the
 * data models, and nullable implant, explant and expiration dates. Only DeviceName is non-null,
 * defaulting to empty.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ImplantableDeviceDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ImplantedByEmployeeId { get; set; }
    public string? ImplantedByName { get; set; }
    public string DeviceName { get; set; } = string.Empty;
    public string? UniqueDeviceIdentifier { get; set; }
    public string? DeviceType { get; set; }
    public string? Manufacturer { get; set; }
    public string? ModelNumber { get; set; }
    public string? SerialNumber { get; set; }
    public string? LotNumber { get; set; }
    public ImplantableDeviceStatus Status { get; set; }
    public DateTime? ImplantDate { get; set; }
    public DateTime? ExplantDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public string? BodySite { get; set; }
    /// <summary>
    /// A free-text string, not an enum, so any value passes through as given.
    /// </summary>
    public string? MriSafetyStatus { get; set; }
    public string? Notes { get; set; }
}
