using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Creates a <c>wa.me</c> chat link from a simple controlled template. No
/// phone number, patient detail, or message content is ever logged.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IWhatsAppChatLinkService
{
    /// <summary>
    /// FrontDesk callers can create links. userId comes from the authenticated caller through
    /// RemoteCaller, not from the request.
    /// </summary>
    Task<OperationResult<WhatsAppChatLinkDto>> CreateChatLinkAsync(
        WhatsAppChatLinkRequestDto request, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
}
