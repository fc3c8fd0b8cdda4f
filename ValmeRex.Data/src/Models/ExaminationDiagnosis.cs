/*
 * Defines a named diagnosis with an optional ICD code, and an entity linking one examination to
 * one diagnosis.
 */
namespace ValmeRex.Data.Models;

public class Diagnosis : NamedEntity
{
    public string Description { get; set; }
    public string? IcdCode { get; set; }
}

public class ExaminationDiagnosis : BaseEntity
{
    public Guid ExaminationId { get; set; }
    public Guid DiagnosisId { get; set; }

    public virtual Examination Examination { get; set; }
    public virtual Diagnosis Diagnosis { get; set; }
}
