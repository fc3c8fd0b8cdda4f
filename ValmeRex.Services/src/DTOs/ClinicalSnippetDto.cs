namespace ValmeRex.Services.DTOs;

/// <summary>A reusable text shortcut. Trigger is what the staff types; Body is
/// what it expands to. IsPersonal distinguishes a doctor's own snippet from the
/// shared clinic-wide ones the front desk maintains.</summary>
public class ClinicalSnippetDto
{
    public Guid? Id { get; set; }
    /// <summary>
    /// Trigger and Body default to empty strings, never null, when not supplied.
    /// </summary>
    public string Trigger { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public bool IsPersonal { get; set; }
}
