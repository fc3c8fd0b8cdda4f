/*
 * Defines chronic disease registry entries for editing and for display. The edit shape carries no
 * Status or LastReviewDate. The display shape adds them, along with derived status text and an
 * overdue flag.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChronicDiseaseRegistryCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public string? DiseaseName { get; set; }
    public string? IcdCode { get; set; }
    public DateTime DiagnosisDate { get; set; }
    public string? CurrentMedications { get; set; }
    public DateTime? NextReviewDate { get; set; }
    public string? ControlLevel { get; set; }
    public string? Notes { get; set; }
}

public class ChronicDiseaseRegistryDto
{
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid Id { get; set; }
    public string? IcdCode { get; set; }
    public DateTime DiagnosisDate { get; set; }
    public string? DiseaseName { get; set; }
    public string? CurrentMedications { get; set; }
    public RegistryStatus Status { get; set; }
    public DateTime? NextReviewDate { get; set; }
    public DateTime? LastReviewDate { get; set; }
    public string? Notes { get; set; }
    public string? ControlLevel { get; set; }
    public string StatusName => Status.ToString();
    /// <summary>
    /// Compares only the date part with the local DateTime.Today. A review due yesterday is
    /// overdue, one due today is not, and a missing NextReviewDate is never overdue.
    /// </summary>
    public bool IsOverdueForReview => NextReviewDate.HasValue && NextReviewDate.Value.Date < DateTime.Today;
}
