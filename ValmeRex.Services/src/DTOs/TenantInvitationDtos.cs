using System.ComponentModel.DataAnnotations;
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// For the Username channel Email names the existing account; for the Email channel it is the
/// address to mail; the Link channel ignores it.
/// </summary>
public class TenantInvitationCreateDto
{
    public InvitationChannel Channel { get; set; }
    /// <summary>Required by the Email and Username channels (checked by the service); as long as the InvitedEmail column.</summary>
    [MaxLength(200)]
    public string? Email { get; set; }
    public Guid? RoleId { get; set; }
    /// <summary>Culture of the invitation email.</summary>
    public string? Culture { get; set; }
}

public class TenantInvitationDto
{
    public Guid Id { get; set; }
    public Guid InvitedTenantId { get; set; }
    public string TenantName { get; set; } = string.Empty;
    public string TenantKey { get; set; } = string.Empty;
    public InvitationChannel Channel { get; set; }
    public Guid? InvitedUserId { get; set; }
    public string? InvitedUsername { get; set; }
    public string? InvitedEmail { get; set; }
    public Guid InvitedByUserId { get; set; }
    public string InvitedByDisplayName { get; set; } = string.Empty;
    /// <summary>InvitationStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    public Guid? RoleId { get; set; }
    public string? RoleName { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? RespondedAt { get; set; }
}

/// <summary>
/// What a link holder sees before accepting an invitation.
/// </summary>
public class TenantInvitationPreviewDto
{
    public Guid InvitedTenantId { get; set; }
    public string TenantName { get; set; } = string.Empty;
    public string InvitedByDisplayName { get; set; } = string.Empty;
    public string? RoleName { get; set; }
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// A created or renewed invitation with its one-time token and join link (not for the Username
/// channel), and whether the invitation email went out.
/// </summary>
public class TenantInvitationShareDto
{
    public TenantInvitationDto Invitation { get; set; } = new();
    public string? Token { get; set; }
    public string? Link { get; set; }
    public bool EmailSent { get; set; }
    public string? EmailError { get; set; }
}
