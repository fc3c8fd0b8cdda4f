using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Synchronization, status, and submission of WhatsApp message templates.
/// Templates are NEVER sent to WhatsApp automatically — submission is an
/// administrator action (<see cref="SubmitTemplateAsync"/>).
///
/// This service does NOT require the Communications module: templates are
/// core clinic records and are managed through the core clinic
/// administration surface (audit follow-up).
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IWhatsAppTemplateService
{
    /// <summary>
    /// Reads the clinic's template records; SyncTemplatesAsync is the call that refreshes their
    /// status from Meta.
    /// </summary>
    Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the resulting template list, so the caller can refresh from the response.
    /// </summary>
    Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> InstallStarterTemplatesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// This is the one method here that sends a template to WhatsApp.
    /// </summary>
    Task<OperationResult<WhatsAppTemplateDto>> SubmitTemplateAsync(Guid templateId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pulls every template from the WhatsApp Business Account, matched by
    /// template name. A client-supplied array is NOT accepted — the synced
    /// status must come from Meta, not the caller (audit follow-up).
    /// </summary>
    Task<OperationResult<IEnumerable<WhatsAppTemplateDto>>> SyncTemplatesAsync(CancellationToken cancellationToken = default);
}
