/*
 * A join row linking one Role to one Permission by their ids.
 */
namespace ValmeRex.Data.Models;

public class RolePermission : BaseEntity
{
    public Guid RoleId { get; set; }
    public virtual Role Role { get; set; } = null!;
    public Guid PermissionId { get; set; }
    public virtual Permission Permission { get; set; } = null!;
}
