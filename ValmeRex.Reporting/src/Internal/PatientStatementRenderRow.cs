/*
 * Totals of one patient statement over PeriodStart to PeriodEnd, as decimals; only StatusName is
 * nullable, and like every public settable string here it can be translated in place by
 * ReportLocalizer.TranslateValues.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// The statement row of the patient statement report.
/// </summary>
internal class PatientStatementRenderRow
{
    public string StatementNumber { get; set; } = string.Empty;
    public string PatientName { get; set; } = string.Empty;
    public DateTime StatementDate { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public decimal TotalCharges { get; set; }
    public decimal TotalPayments { get; set; }
    public decimal BalanceDue { get; set; }
    public string? StatusName { get; set; }
}
