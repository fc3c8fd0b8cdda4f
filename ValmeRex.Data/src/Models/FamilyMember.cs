/*
 * Links a patient to a FamilyGroup with a relationship, an emergency-contact flag and notes.
 */
namespace ValmeRex.Data.Models;

public class FamilyMember : BaseEntity
{
    public Guid FamilyGroupId { get; set; }
    public Guid PatientId { get; set; }
    /// <summary>
    /// Relationship here is an enum, unlike the free-text Relationship on FamilyMedicalHistory.
    /// </summary>
    public FamilyRelationship Relationship { get; set; }
    public bool IsEmergencyContact { get; set; }
    public string? Notes { get; set; }

    public virtual FamilyGroup FamilyGroup { get; set; } = null!;
    public virtual Patient? Patient { get; set; }
}
