/*
 * Flat, display-ready values of one insurance claim for the report. Amounts are decimals,
 * ClaimedAmount always set, while the approved, paid and patient amounts and the submission,
 * processing and payment dates are nullable.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// The claim row of the insurance claim report.
/// </summary>
internal class InsuranceClaimRenderRow
{
    public string ClaimNumber { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? InsuranceProviderName { get; set; }
    public string? PolicyNumber { get; set; }
    public string? InvoiceNumber { get; set; }
    public DateTime ServiceDate { get; set; }
    public DateTime? SubmissionDate { get; set; }
    public decimal ClaimedAmount { get; set; }
    public decimal? ApprovedAmount { get; set; }
    public decimal? PaidAmount { get; set; }
    public decimal? PatientResponsibility { get; set; }
    /// <summary>
    /// Status is a public read-write string, so ReportLocalizer.TranslateValues can replace a whole
    /// known value here in place, e.g. Denied or Submitted.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public string? DenialReason { get; set; }
    public DateTime? ProcessedDate { get; set; }
    public DateTime? PaymentDate { get; set; }
    public string? ServiceDescription { get; set; }
    public string? DiagnosisCodes { get; set; }
    public string? ProcedureCodes { get; set; }
    public string? Notes { get; set; }
}
