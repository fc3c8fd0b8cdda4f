/*
 * A login account holding credential, lockout and session fields, an optional link to an employee,
 * and its roles and tenants.
 */
namespace ValmeRex.Data.Models;

public class AppUser : BaseEntity
{
    public string DisplayName { get; set; } = string.Empty;
    public string? Email { get; set; }
    public Guid? EmployeeId { get; set; }
    /// <summary>
    /// A plain counter, and this class does not tie it to LockoutEnd, so both are set from outside.
    /// </summary>
    public int FailedLoginAttempts { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public DateTime? LockoutEnd { get; set; }
    public string PasswordHash { get; set; } = string.Empty;
    public DateTime? SessionsRevokedAt { get; set; }
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// The role and tenant collections start empty, never null, on a new instance.
    /// </summary>
    public ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();
    public Employee? Employee { get; set; }
    public ICollection<UserTenant> UserTenants { get; set; } = new List<UserTenant>();
}
