using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// An invitation to join InvitedTenant with a role, sent to a username or an email address.
/// Only the hash of the link token is stored.
/// </summary>
public class TenantInvitation : BaseEntity
{
    public Guid InvitedTenantId { get; set; }
    public virtual Tenant? InvitedTenant { get; set; }
    public Guid InvitedByUserId { get; set; }
    public virtual AppUser? InvitedByUser { get; set; }
    /// <summary>Null means accepting grants membership without a role.</summary>
    public Guid? RoleId { get; set; }
    public virtual Role? Role { get; set; }

    public InvitationChannel Channel { get; set; }
    public Guid? InvitedUserId { get; set; }
    public string? InvitedUsername { get; set; }

    [MaxLength(200)]
    public string? InvitedEmail { get; set; }

    [MaxLength(64)]
    public string? TokenHash { get; set; }

    public InvitationStatus Status { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? RespondedAt { get; set; }
}
