/*
 * Holds an insurance company's contact details and active flag, and reaches the policies and
 * claims that belong to it through collections that start empty rather than null.
 */
namespace ValmeRex.Data.Models;

public class InsuranceProvider : NamedEntity
{
    public string? Code { get; set; }
    public string? ContactPerson { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public string? Website { get; set; }
    /// <summary>
    /// New providers start active until this is switched off.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }

    public virtual ICollection<InsurancePolicy> Policies { get; set; } = new List<InsurancePolicy>();
    public virtual ICollection<InsuranceClaim> Claims { get; set; } = new List<InsuranceClaim>();
}
