namespace ValmeRex.Data.Models;

/// <summary>
/// An entry of the Direct address book, optionally tied to one of the clinic's employees.
/// </summary>
public class DirectAddress : BaseEntity
{
    public string DirectEmailAddress { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public Guid? EmployeeId { get; set; }
    public string? Organization { get; set; }
    public string? Specialty { get; set; }
    public string? CertificateThumbprint { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual Employee? Employee { get; set; }
}
