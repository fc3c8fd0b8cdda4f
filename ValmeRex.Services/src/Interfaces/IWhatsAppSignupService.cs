using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Facebook Embedded Signup: the launcher payload (public App ID + config
/// ID — never secrets) and the completion handler that exchanges the
/// sign-up code for a long-lived token server-side, bootstraps the WABA,
/// and stores everything the same encrypted way manual connect does.
/// </summary>
public interface IWhatsAppSignupService
{
    /// <summary>
    /// The config is nullable, so callers check it before launching signup.
    /// </summary>
    Task<OperationResult<WhatsAppEmbeddedSignupConfigDto?>> GetEmbeddedSignupConfigAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the connect methods, userId here has no RemoteCaller attribute, and this interface
    /// declares no RemoteService level.
    /// </summary>
    Task<OperationResult<WhatsAppAccountDto>> CompleteEmbeddedSignupAsync(
        WhatsAppEmbeddedSignupDto dto, Guid? userId = null, CancellationToken cancellationToken = default);
}
