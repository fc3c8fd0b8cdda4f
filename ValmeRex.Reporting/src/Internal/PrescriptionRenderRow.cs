namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Header row of the prescription report: patient, visit vitals and follow-up, with the diagnoses joined into one text.
/// </summary>
internal class PrescriptionRenderRow
{
    public string PatientName { get; set; } = string.Empty;
    public string PatientCode { get; set; } = string.Empty;
    public int PatientAge { get; set; }
    public string? PatientGender { get; set; }
    public DateTime ExaminationDate { get; set; }
    public string? DoctorName { get; set; }
    public string DiagnosesText { get; set; } = string.Empty;
    public string? Symptoms { get; set; }
    public double Temperature { get; set; }
    public double Weight { get; set; }
    public double BloodPressureHigh { get; set; }
    public double BloodPressureLow { get; set; }
    public int FollowUpDays { get; set; }
    public DateTime? FollowUpDate { get; set; }
}
