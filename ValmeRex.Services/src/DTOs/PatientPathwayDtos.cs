/*
 * PatientPathwayDto reads back a patient's place on a clinical pathway: the current step, dates
 * and PathwayStatus. PatientPathwayCreateDto is the shape for starting one.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientPathwayDto
{
    public Guid ClinicalPathwayId { get; set; }
    public int CurrentStep { get; set; }
    public DateTime? EndDate { get; set; }
    public Guid Id { get; set; }
    public string? PathwayName { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public PathwayStatus Status { get; set; }
    public string StatusName => Status.ToString();
}

public class PatientPathwayCreateDto
{
    public Guid ClinicalPathwayId { get; set; }
    public Guid PatientId { get; set; }
    /// <summary>
    /// StartDate defaults to DateTime.Today, which is the local date at midnight, taken when the
    /// object is built.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.Today;
}
