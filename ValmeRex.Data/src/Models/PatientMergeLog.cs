/*
 * Records a merge of one patient record into another: the survivor and retired ids, who merged
 * them, when, and JSON describing field choices and moved entities.
 */
namespace ValmeRex.Data.Models
{
    public class PatientMergeLog : BaseEntity
    {
        public Guid SurvivorPatientId { get; set; }
        public Guid RetiredPatientId { get; set; }
        public Guid? MergedByEmployeeId { get; set; }
        public DateTime MergedDate { get; set; }
        public string? FieldResolutionsJson { get; set; }
        public string? EntitiesMigratedJson { get; set; }

        public Patient SurvivorPatient { get; set; } = null!;
        public Employee? MergedByEmployee { get; set; }
    }
}
