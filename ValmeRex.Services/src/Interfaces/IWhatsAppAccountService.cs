using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Administration-level control of the clinic's WhatsApp Business connection
/// (manual setup). Embedded Signup is a later, optional integration — see the
/// architecture document.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IWhatsAppAccountService
{
    /// <summary>
    /// The documented re-read from the WhatsApp API is RefreshStatusAsync, not this call.
    /// </summary>
    Task<OperationResult<WhatsAppStatusDto>> GetStatusAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// userId is filled from the authenticated caller through RemoteCaller, so a remote client does
    /// not supply it.
    /// </summary>
    Task<OperationResult<WhatsAppAccountDto>> ConnectManuallyAsync(
        WhatsAppManualConnectDto dto, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no caller id, unlike connecting and sending the test message.
    /// </summary>
    Task<OperationResult> DisconnectAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Re-reads the connected phone number through the WhatsApp API and
    /// stores the fresh status snapshot. The client never supplies the
    /// status; it always comes from the real API (audit follow-up).
    /// </summary>
    Task<OperationResult<WhatsAppAccountDto>> RefreshStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a real one-line test message to verify the connection. The
    /// outcome is recorded on the account and in the message log.
    /// </summary>
    Task<OperationResult> SendTestMessageAsync(
        string phoneNumber, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<WhatsAppSettingsDto>> SaveSettingsAsync(WhatsAppSettingsDto settings, CancellationToken cancellationToken = default);

    /// <summary>
    /// Platform-reported message and conversation usage for the clinic's
    /// connected WhatsApp phone number over a date range.
    /// </summary>
    Task<OperationResult<WhatsAppUsageDto>> GetUsageAsync(
        DateTime @from, DateTime to, CancellationToken cancellationToken = default);
}
