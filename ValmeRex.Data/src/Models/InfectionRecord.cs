/*
 * Records one infection for a patient with its type, status, organism, detection and resolution
 * dates and source. It also holds reporting flags, the antibiotic used, control measures and lab
 * results.
 */
namespace ValmeRex.Data.Models;

public class InfectionRecord : BaseEntity
{
    public Guid PatientId { get; set; }
    public InfectionType Type { get; set; }
    public InfectionStatus Status { get; set; }
    public string? OrganismName { get; set; }
    public DateTime DetectionDate { get; set; }
    public DateTime? ResolutionDate { get; set; }
    public string? Source { get; set; }
    /// <summary>
    /// IsHealthcareAssociated and IsReportable both start false.
    /// </summary>
    public bool IsHealthcareAssociated { get; set; }
    public bool IsReportable { get; set; }
    public string? AntibioticUsed { get; set; }
    public string? ControlMeasures { get; set; }
    public string? LabResults { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
}
