/*
 * Two shapes for an infection record on a patient. The create/update shape adds Source, LabResults
 * and Notes, which the read shape does not return, and its Id is nullable. The read shape instead
 * adds a PatientName that defaults to empty.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class InfectionRecordDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public InfectionType Type { get; set; }
    public InfectionStatus Status { get; set; }
    public string? OrganismName { get; set; }
    public DateTime DetectionDate { get; set; }
    public DateTime? ResolutionDate { get; set; }
    public string? AntibioticUsed { get; set; }
    public bool IsHealthcareAssociated { get; set; }
    public string? ControlMeasures { get; set; }
    /// <summary>
    /// Set by the caller; nothing in this type derives it from Type or IsHealthcareAssociated.
    /// </summary>
    public bool IsReportable { get; set; }
}

public class InfectionRecordCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public InfectionType Type { get; set; }
    public InfectionStatus Status { get; set; }
    public string? OrganismName { get; set; }
    public DateTime DetectionDate { get; set; }
    public DateTime? ResolutionDate { get; set; }
    public string? Source { get; set; }
    public string? AntibioticUsed { get; set; }
    public bool IsHealthcareAssociated { get; set; }
    public string? ControlMeasures { get; set; }
    public string? LabResults { get; set; }
    public string? Notes { get; set; }
    public bool IsReportable { get; set; }
}
