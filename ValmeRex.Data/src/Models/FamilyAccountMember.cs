/*
 * Joins one patient to a FamilyAccount with a join date and an active flag that starts true.
 */
namespace ValmeRex.Data.Models;

public class FamilyAccountMember : BaseEntity
{
    public Guid FamilyAccountId { get; set; }
    public Guid PatientId { get; set; }
    public DateTime JoinedDate { get; set; }
    public bool IsActive { get; set; } = true;

    public virtual FamilyAccount FamilyAccount { get; set; } = null!;
    public virtual Patient? Patient { get; set; }
}
