namespace ValmeRex.Data.Models;

/// <summary>
/// Membership of a user in a clinic (MemberTenant).
/// </summary>
public class UserTenant : BaseEntity
{
    public Guid UserId { get; set; }
    public virtual AppUser User { get; set; } = null!;
    public Guid MemberTenantId { get; set; }
    public virtual Tenant MemberTenant { get; set; } = null!;
}
