namespace ValmeRex.Reporting.Internal;

/// <summary>
/// One visit of the visit history report; diagnoses and medications are joined into text.
/// </summary>
internal class VisitHistoryRow
{
    public DateTime Date { get; set; }
    public string DiagnosesText { get; set; } = string.Empty;
    public string MedicationsText { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
