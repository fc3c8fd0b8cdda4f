namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Password-reset and email-verification mails, and the links they carry
/// (/reset-password/ and /verify-email/).
/// </summary>
public interface IAccountEmailService
{
    /// <summary>
    /// Mails a one-hour reset link to the account with this email, if there is one.
    /// </summary>
    Task<OperationResult> RequestPasswordResetAsync(string email, string culture, CancellationToken cancellationToken = default);
    Task<OperationResult> ResetPasswordAsync(string token, string newPassword, CancellationToken cancellationToken = default);
    /// <summary>
    /// Mails a three-day verification link to the user's address.
    /// </summary>
    Task<OperationResult> SendVerificationAsync(Guid userId, string culture, CancellationToken cancellationToken = default);
    Task<OperationResult> VerifyEmailAsync(string token, CancellationToken cancellationToken = default);
}
