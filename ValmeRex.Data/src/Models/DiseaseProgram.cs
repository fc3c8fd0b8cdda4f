/*
 * Defines a disease program with an optional type and length in months, plus the patient
 * Enrollments in it.
 */
namespace ValmeRex.Data.Models;

public class DiseaseProgram : NamedEntity
{
    public string? Description { get; set; }
    public string? DiseaseType { get; set; }
    public int? DurationMonths { get; set; }
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Enrollments starts as an empty list.
    /// </summary>
    public virtual ICollection<PatientDiseaseEnrollment> Enrollments { get; set; } = new List<PatientDiseaseEnrollment>();
}
