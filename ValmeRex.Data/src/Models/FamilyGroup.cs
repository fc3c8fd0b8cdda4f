/*
 * Names a family, lists its Members and has an optional primary contact patient.
 */
namespace ValmeRex.Data.Models;

public class FamilyGroup : BaseEntity
{
    public string FamilyName { get; set; } = string.Empty;
    public Guid? PrimaryContactPatientId { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? PrimaryContactPatient { get; set; }
    /// <summary>
    /// Members starts as an empty list.
    /// </summary>
    public virtual ICollection<FamilyMember> Members { get; set; } = new List<FamilyMember>();
}
