/*
 * Groups patients under one shared account with a primary patient, optional credit limit, running
 * balance and status, and holds its Members.
 */
namespace ValmeRex.Data.Models;

public class FamilyAccount : BaseEntity
{
    public string AccountName { get; set; } = string.Empty;
    public Guid PrimaryPatientId { get; set; }
    /// <summary>
    /// A null CreditLimit means no limit is stored, and CurrentBalance starts at 0.
    /// </summary>
    public decimal? CreditLimit { get; set; }
    public decimal CurrentBalance { get; set; }
    public FamilyAccountStatus Status { get; set; }
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }

    public virtual Patient? PrimaryPatient { get; set; }
    public virtual ICollection<FamilyAccountMember> Members { get; set; } = new List<FamilyAccountMember>();
}
