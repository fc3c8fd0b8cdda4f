/*
 * Enrols a patient in a disease program, with an optional assigned employee, status, enrolment and
 * completion dates and the next review date.
 */
namespace ValmeRex.Data.Models
{
    public class PatientDiseaseEnrollment : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid DiseaseProgramId { get; set; }
        public Guid? AssignedEmployeeId { get; set; }
        public DiseaseEnrollmentStatus Status { get; set; }
        public DateTime EnrolledDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public DateTime? NextReviewDate { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        /// <summary>
        /// Declared non-nullable but starts as null!, holding a value only once assigned.
        /// </summary>
        public DiseaseProgram DiseaseProgram { get; set; } = null!;
        public Employee? AssignedEmployee { get; set; }
    }
}
