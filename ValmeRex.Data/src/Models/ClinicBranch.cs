/*
 * A clinic branch with contact details, a manager, a location and working hours kept as JSON.
 */
namespace ValmeRex.Data.Models;

public class ClinicBranch : NamedEntity
{
    public bool IsMainBranch { get; set; }
    public string? City { get; set; }
    public string? Region { get; set; }
    public string? ManagerName { get; set; }
    public Guid? ManagerEmployeeId { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// Defaults to true, unlike the other IsActive flags in these models, so a new branch starts
    /// active.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string? WorkingHoursJson { get; set; }
}
