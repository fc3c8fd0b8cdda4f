/*
 * Request and response shapes for an invitation token; the response may carry a preview of the
 * invitation.
 */
namespace ValmeRex.Services.DTOs;

public class InvitationTokenRequest
{
    public string Token { get; set; } = string.Empty;
}

public class InvitationTokenResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public TenantInvitationPreviewDto? Invitation { get; set; }
}
