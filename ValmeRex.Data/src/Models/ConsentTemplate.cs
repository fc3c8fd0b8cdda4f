/*
 * Defines a consent form template: body text, whether a signature or a witness is needed, an
 * optional validity period, a type and a language.
 */
namespace ValmeRex.Data.Models;

public class ConsentTemplate : NamedEntity
{
    public string BodyTemplate { get; set; } = string.Empty;
    public bool RequiresSignature { get; set; }
    public bool RequiresWitness { get; set; }
    /// <summary>
    /// ValidForDays is nullable, so a template can have no day count.
    /// </summary>
    public int? ValidForDays { get; set; }
    public ConsentType Type { get; set; }
    public string Language { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public bool IsDefault { get; set; }
}
