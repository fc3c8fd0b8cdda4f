namespace ValmeRex.Data.Models;

/// <summary>
/// A clinic role. Seeded system roles (Administrator, Doctor, Receptionist, Accountant) have IsSystem set.
/// </summary>
public class Role : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsSystem { get; set; }

    public virtual ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();
    public virtual ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
}
