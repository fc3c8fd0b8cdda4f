namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Patient header of the visit history report, with the chronic conditions joined into one text.
/// </summary>
internal class PatientVisitSummaryRenderRow
{
    public string PatientName { get; set; } = string.Empty;
    public string PatientCode { get; set; } = string.Empty;
    public int PatientAge { get; set; }
    public string? PatientGender { get; set; }
    public string ChronicConditionsText { get; set; } = string.Empty;
}
