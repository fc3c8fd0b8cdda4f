/*
 * A named certificate template with a type, body text, language, and active and default flags.
 */
namespace ValmeRex.Data.Models;

public class CertificateTemplate : NamedEntity
{
    public bool IsActive { get; set; }
    public CertificateType Type { get; set; }
    public string? BodyTemplate { get; set; }
    public string? Language { get; set; }
    public bool IsDefault { get; set; }
}
