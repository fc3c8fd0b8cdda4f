/*
 * Request to change a user's password, with an option to sign out the user's other sessions.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChangePasswordDto
{
    public Guid UserId { get; set; }
    public string CurrentPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
    public bool SignOutOtherSessions { get; set; }
}
