/*
 * Holds a reusable message template: its channel type, category, language, subject and body. It
 * also carries fields that mirror the template's name, ID, status, category and status reason at
 * an outside provider.
 */
namespace ValmeRex.Data.Models;

public class CommunicationTemplate : NamedEntity
{
    public string? ProviderTemplateName { get; set; }
    public string? ProviderTemplateId { get; set; }
    public string? ProviderStatus { get; set; }
    public string? ProviderCategory { get; set; }
    public string? ProviderStatusReason { get; set; }
    public CommunicationType Type { get; set; }
    public TemplateCategory Category { get; set; }
    public string? Subject { get; set; }
    public string Body { get; set; } = string.Empty;
    /// <summary>
    /// IsActive and IsDefault both start false.
    /// </summary>
    public bool IsActive { get; set; }
    public bool IsDefault { get; set; }
    public string Language { get; set; } = string.Empty;
    /// <summary>
    /// ProviderSyncedAt is non-nullable, so a template never synced holds DateTime.MinValue.
    /// </summary>
    public DateTime ProviderSyncedAt { get; set; }
}
