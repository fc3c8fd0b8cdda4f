/*
 * Summarizes one user across clinics for platform screens, with status flags, the home clinic and
 * role names.
 */
namespace ValmeRex.Services.DTOs;

public class PlatformUserSummaryDto
{
    public string DisplayName { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? HomeClinicName { get; set; }
    /// <summary>
    /// Nullable together with HomeClinicName, so a user need not have a home clinic.
    /// </summary>
    public Guid? HomeTenantId { get; set; }
    public bool IsActive { get; set; }
    public bool IsLockedOut { get; set; }
    public DateTime? LastLoginAt { get; set; }
    /// <summary>
    /// Role names as plain strings; the list starts empty.
    /// </summary>
    public List<string> Roles { get; set; } = new();
    public Guid UserId { get; set; }
    public string Username { get; set; } = string.Empty;
}
