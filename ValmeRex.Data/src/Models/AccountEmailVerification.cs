/*
 * Links a user to an email address, with a nullable VerifiedAt time.
 */
namespace ValmeRex.Data.Models;

public class AccountEmailVerification : BaseEntity
{
    public Guid UserId { get; set; }
    public string Email { get; set; } = string.Empty;
    public DateTime? VerifiedAt { get; set; }
}
