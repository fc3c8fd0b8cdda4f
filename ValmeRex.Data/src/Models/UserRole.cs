/*
 * A join row that assigns one Role to one AppUser by their ids.
 */
namespace ValmeRex.Data.Models;

public class UserRole : BaseEntity
{
    public Guid UserId { get; set; }
    public virtual AppUser User { get; set; } = null!;
    public Guid RoleId { get; set; }
    public virtual Role Role { get; set; } = null!;
}
