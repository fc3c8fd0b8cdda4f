/*
 * Records a device implanted in a patient: name, type, identifiers and manufacturer details,
 * status, and implant, explant and expiration dates. It also holds the body site, MRI safety
 * status and the implanting employee.
 */
namespace ValmeRex.Data.Models;

public class ImplantableDevice : BaseEntity
{
    public Guid PatientId { get; set; }
    public string DeviceName { get; set; } = string.Empty;
    public string? DeviceType { get; set; }
    /// <summary>
    /// The device identifier, model, serial and lot numbers are all optional.
    /// </summary>
    public string? UniqueDeviceIdentifier { get; set; }
    public string? Manufacturer { get; set; }
    public string? ModelNumber { get; set; }
    public string? SerialNumber { get; set; }
    public string? LotNumber { get; set; }
    public ImplantableDeviceStatus Status { get; set; }
    /// <summary>
    /// ImplantDate is required, while ExplantDate and ExpirationDate are nullable.
    /// </summary>
    public DateTime ImplantDate { get; set; }
    public DateTime? ExplantDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public string? BodySite { get; set; }
    public string? MriSafetyStatus { get; set; }
    public Guid? ImplantedByEmployeeId { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
    public virtual Employee? ImplantedByEmployee { get; set; }
}
