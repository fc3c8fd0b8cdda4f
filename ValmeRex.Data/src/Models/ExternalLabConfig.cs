/*
 * Stores settings for an outside lab: name, code, endpoint URL, protocol and ApiKeyEncrypted.
 */
namespace ValmeRex.Data.Models;

public class ExternalLabConfig : BaseEntity
{
    public string LabName { get; set; } = string.Empty;
    public string LabCode { get; set; } = string.Empty;
    public string? EndpointUrl { get; set; }
    public string? ApiKeyEncrypted { get; set; }
    public string? Protocol { get; set; }
    /// <summary>
    /// IsActive starts true.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
