namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Header row of the treatment plan document. PlanDate is already local time.
/// </summary>
internal class TreatmentPlanRenderRow
{
    public string Title { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? DoctorName { get; set; }
    public DateTime PlanDate { get; set; }
    public string StatusName { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
