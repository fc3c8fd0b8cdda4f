/*
 * Flat values of one lab order for the report header, with nullable collection and result dates
 * and two plain counts of its tests.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Order header shared by the lab requisition and lab result reports.
/// </summary>
internal class LabOrderRenderRow
{
    public string OrderNumber { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public string? OrderedByName { get; set; }
    public DateTime OrderDate { get; set; }
    /// <summary>
    /// Priority and Status are plain settable strings; whole values such as Routine, Urgent or Stat
    /// are swapped in place by ReportLocalizer.TranslateValues.
    /// </summary>
    public string Priority { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? ClinicalNotes { get; set; }
    public DateTime? CollectionDate { get; set; }
    public DateTime? ResultDate { get; set; }
    public string? ExternalLabReference { get; set; }
    public int TotalTests { get; set; }
    public int CompletedTests { get; set; }
}
