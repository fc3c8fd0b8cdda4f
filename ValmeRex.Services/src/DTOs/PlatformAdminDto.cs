/*
 * Describes a platform administrator account for display; it has no password or credential field.
 */
namespace ValmeRex.Services.DTOs;

public class PlatformAdminDto
{
    public string DisplayName { get; set; } = string.Empty;
    public string? Email { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public string Username { get; set; } = string.Empty;
}
