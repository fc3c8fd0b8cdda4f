/*
 * Links two patient records with a relationship type and a primary-guardian flag; both ends are
 * Patient navigations.
 */
namespace ValmeRex.Data.Models
{
    public class PatientRelationship : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid RelatedPatientId { get; set; }
        public RelationshipType RelationshipType { get; set; }
        public bool IsPrimaryGuardian { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public Patient RelatedPatient { get; set; } = null!;
    }
}
