/*
 * Remote contract at the FrontDesk access level for the WhatsApp inbox, keyed by contact id. It
 * lists conversations with an optional search and unread filter, opens one and marks it read, and
 * sends free text or a stored template. It also links a contact to a patient, records consent,
 * saves received media into documents and counts unread items. The two sending calls take the user
 * id through a RemoteCaller parameter.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IWhatsAppInboxService
{
    Task<OperationResult<IEnumerable<WhatsAppConversationDto>>> GetConversationsAsync(string? search = null, bool unreadOnly = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// The conversation detail comes back as a nullable DTO inside the result.
    /// </summary>
    Task<OperationResult<WhatsAppConversationDetailDto?>> GetConversationAsync(Guid contactId, CancellationToken cancellationToken = default);
    Task<OperationResult> MarkConversationReadAsync(Guid contactId, CancellationToken cancellationToken = default);
    Task<OperationResult<WhatsAppMessageDto>> SendTextAsync(Guid contactId, string text, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<WhatsAppMessageDto>> SendTemplateAsync(Guid contactId, Guid templateId, [RemoteCaller] Guid? userId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists the templates offered for SendTemplateAsync, which takes a template id rather than
    /// content.
    /// </summary>
    Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> GetSendableTemplatesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a chat with a clinic patient that has no WhatsApp conversation
    /// yet. Creates (or finds) a contact pre-linked to the patient and
    /// returns its id.
    /// </summary>
    Task<OperationResult<Guid>> StartConversationAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Accepts a null patient id as well as a real one, and returns the updated contact.
    /// </summary>
    Task<OperationResult<WhatsAppContactDto>> LinkPatientAsync(Guid contactId, Guid? patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<WhatsAppContactDto>> SetConsentAsync(Guid contactId, bool optedIn, CancellationToken cancellationToken = default);
    Task<OperationResult<WhatsAppMessageDto>> SaveMediaToDocumentsAsync(Guid messageId, CancellationToken cancellationToken = default);
    Task<OperationResult<int>> GetUnreadCountAsync(CancellationToken cancellationToken = default);
}
