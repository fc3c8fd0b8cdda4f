namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// One platform-level WhatsApp Business signal from Meta's account_update webhook. Which
/// properties are populated depends on <see cref="Event"/>: <see cref="CurrentLimit"/> for
/// messaging-cap changes, <see cref="TemplateName"/>, <see cref="TemplateLanguage"/> and
/// <see cref="TemplateId"/> for template-related events, and <see cref="Reason"/> for the
/// specifics of pending actions and restrictions.
/// </summary>
public sealed class WhatsAppAccountEvent
{
    /// <summary>The <c>event</c> field.</summary>
    public string Event { get; init; } = null!;
    /// <summary>
    /// Meta sends each of these only for some event types, so all are nullable. Check Event before
    /// relying on any of them.
    /// </summary>
    public string? CurrentLimit { get; init; }
    public string? TemplateName { get; init; }
    public string? TemplateLanguage { get; init; }
    public string? TemplateId { get; init; }
    public string? Reason { get; init; }
}
