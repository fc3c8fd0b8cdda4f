/*
 * Collects the data for one examination's prescription report: clinic header, patient details,
 * vitals, diagnoses, prescribed items, dental procedures and follow-up.
 */
namespace ValmeRex.Services.DTOs;

public class PrescriptionReportDto
{
    public string ClinicName { get; set; } = string.Empty;
    public string? ClinicAddress { get; set; }
    public string? ClinicPhone { get; set; }
    public DateTime ExaminationDate { get; set; }
    public string? DoctorName { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string PatientCode { get; set; } = string.Empty;
    public int PatientAge { get; set; }
    public string? PatientGender { get; set; }
    public string? Symptoms { get; set; }
    /// <summary>
    /// These vitals are non-nullable doubles, so an unset value reads as 0.
    /// </summary>
    public double Temperature { get; set; }
    public double Weight { get; set; }
    public double BloodPressureHigh { get; set; }
    public double BloodPressureLow { get; set; }
    public List<string> Diagnoses { get; set; } = new();
    public List<PrescriptionReportItemDto> Prescriptions { get; set; } = new();
    public List<DentalProcedureDto> DentalProcedures { get; set; } = new();
    /// <summary>
    /// The day count and the nullable FollowUpDate are separate fields; nothing in this type keeps
    /// them in step.
    /// </summary>
    public int FollowUpDays { get; set; }
    public DateTime? FollowUpDate { get; set; }
}

public class PrescriptionReportItemDto
{
    public string MedicationName { get; set; } = string.Empty;
    /// <summary>
    /// Optional text, unlike the required int Duration.
    /// </summary>
    public string? Dosage { get; set; }
    public int Duration { get; set; }
    public string? Notes { get; set; }
}
