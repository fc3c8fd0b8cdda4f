/*
 * One shape for a clinic branch: its location, contact details, a main-branch flag, and an
 * optional manager given both as an employee identifier and as a display name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicBranchDto
{
    public string? City { get; set; }
    public string? Region { get; set; }
    public bool IsMainBranch { get; set; }
    public string? ManagerName { get; set; }
    public Guid? ManagerEmployeeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string Email { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public Guid Id { get; set; }
}
