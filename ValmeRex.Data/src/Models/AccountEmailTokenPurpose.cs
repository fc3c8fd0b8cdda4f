/*
 * Names the purposes an account email token can serve; numbering starts at 1, so 0 matches no
 * member.
 */
namespace ValmeRex.Data.Models;

public enum AccountEmailTokenPurpose
{
    PasswordReset = 1,
    EmailVerification,
}
