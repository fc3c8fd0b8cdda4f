namespace ValmeRex.Reporting.Internal;

/// <summary>
/// The visit row of the visit summary: vitals and the SOAP notes of one examination.
/// </summary>
internal class VisitSummaryRenderRow
{
    public string? PatientName { get; set; }
    public DateTime Date { get; set; }
    public double Temperature { get; set; }
    public double Weight { get; set; }
    public double RespiratoryRate { get; set; }
    public double BloodPressureHigh { get; set; }
    public double BloodPressureLow { get; set; }
    public double HeartRate { get; set; }
    public double SpO2 { get; set; }
    public string? SubjectiveData { get; set; }
    public string? ObjectiveData { get; set; }
    public string? PositiveData { get; set; }
    public int FollowUpPeriod { get; set; }
    public string? FollowUpData { get; set; }
}
