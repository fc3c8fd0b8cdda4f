/*
 * Registers a patient's chronic disease with an ICD code, diagnosis date, status, control level,
 * medications and review dates.
 */
namespace ValmeRex.Data.Models;

public class ChronicDiseaseRegistry : BaseEntity
{
    public Patient Patient { get; set; } = null!;
    public Guid PatientId { get; set; }
    public RegistryStatus Status { get; set; }
    public string? DiseaseName { get; set; }
    public string? IcdCode { get; set; }
    public DateTime DiagnosisDate { get; set; }
    public string? CurrentMedications { get; set; }
    public DateTime? NextReviewDate { get; set; }
    public string? ControlLevel { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Both review dates are nullable and independent of each other.
    /// </summary>
    public DateTime? LastReviewDate { get; set; }
}
