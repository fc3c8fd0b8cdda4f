/*
 * Assigns educational material to a patient, optionally from an examination, and tracks whether it
 * was viewed and completed.
 */
namespace ValmeRex.Data.Models
{
    public class PatientEducationAssignment : BaseEntity
    {
        public Guid PatientId { get; set; }
        /// <summary>
        /// Two material links exist: the required MaterialId with Material (EducationalMaterial)
        /// and the optional EducationMaterialId with EducationMaterial; they point at different
        /// types and are set separately.
        /// </summary>
        public Guid MaterialId { get; set; }
        public Guid? EducationMaterialId { get; set; }
        public Guid? ExaminationId { get; set; }
        public Guid? AssignedByEmployeeId { get; set; }
        public DateTime AssignedDate { get; set; }
        public bool IsViewed { get; set; }
        public DateTime? ViewedDate { get; set; }
        public bool IsCompleted { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public EducationalMaterial? Material { get; set; }
        public EducationMaterial? EducationMaterial { get; set; }
        public Employee? AssignedByEmployee { get; set; }
    }
}
