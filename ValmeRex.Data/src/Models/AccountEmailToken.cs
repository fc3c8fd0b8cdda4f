/*
 * Records an account email token for one user: its purpose, target address, a TokenHash string, an
 * expiry time and a nullable UsedAt.
 */
namespace ValmeRex.Data.Models;

public class AccountEmailToken : BaseEntity
{
    public DateTime? UsedAt { get; set; }
    public Guid UserId { get; set; }
    public AccountEmailTokenPurpose Purpose { get; set; }
    public string TokenHash { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}
