namespace ValmeRex.Services.DTOs;

public class PlatformUserSummaryDto
{
    public string? DisplayName { get; set; }
    public string? Email { get; set; }
    public string? HomeClinicName { get; set; }
    public Guid? HomeTenantId { get; set; }
    public bool IsActive { get; set; }
    public bool IsLockedOut { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public string? Roles { get; set; }
    public Guid? UserId { get; set; }
    public string? Username { get; set; }
}
