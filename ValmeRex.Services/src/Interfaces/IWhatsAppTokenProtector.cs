namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Encrypts and decrypts WhatsApp API tokens at rest. An established project
/// pattern — the same DPAPI-when-available primitive as TOTP secrets and SFTP
/// passwords — implemented here in Services rather than promoting Server's
/// <c>ITwoFactorSecretProtector</c> into a shared abstraction (the same
/// recorded decision as the Payments provider).
///
/// A token never appears in an ValmeRex log and is never returned to the
/// client after it has been stored.
/// </summary>
public interface IWhatsAppTokenProtector
{
    /// <summary>
    /// Callers check this before relying on Protect or Unprotect.
    /// </summary>
    bool IsConfigured { get; }
    string Protect(string token);
    /// <summary>
    /// The reverse of Protect: it takes only values that Protect produced.
    /// </summary>
    string Unprotect(string protectedToken);
}
