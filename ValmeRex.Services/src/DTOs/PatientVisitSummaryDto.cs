/*
 * Summarises a patient's visits. It holds the clinic's contact details, the patient's code, age,
 * gender and chronic conditions, and one PatientVisitSummaryItemDto per visit.
 */
namespace ValmeRex.Services.DTOs;

public class PatientVisitSummaryDto
{
    public string ClinicName { get; set; } = string.Empty;
    public string? ClinicAddress { get; set; }
    public string? ClinicPhone { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string PatientCode { get; set; } = string.Empty;
    /// <summary>
    /// PatientAge is a stored number and is not derived from any date here.
    /// </summary>
    public int PatientAge { get; set; }
    public string? PatientGender { get; set; }
    public List<string> ChronicConditions { get; set; } = new();
    public List<PatientVisitSummaryItemDto> Visits { get; set; } = new();
}

/// <summary>
/// Holds one visit, with diagnoses and medications as name lists that start empty.
/// </summary>
public class PatientVisitSummaryItemDto
{
    public DateTime Date { get; set; }
    public List<string> Diagnoses { get; set; } = new();
    public List<string> Medications { get; set; } = new();
    public string? Notes { get; set; }
}
