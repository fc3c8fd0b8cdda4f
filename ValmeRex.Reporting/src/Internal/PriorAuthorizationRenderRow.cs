/*
 * Flat values of one prior authorization for the report; ApprovedUnits is nullable while UsedUnits
 * is always a count that defaults to zero, and all dates except none are optional.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// The authorization row of the prior authorization report.
/// </summary>
internal class PriorAuthorizationRenderRow
{
    public string AuthorizationNumber { get; set; } = string.Empty;
    public string PatientName { get; set; } = string.Empty;
    public string? ServiceDescription { get; set; }
    public string ServiceCode { get; set; } = string.Empty;
    public string? StatusName { get; set; }
    public DateTime? SubmittedDate { get; set; }
    public DateTime? ApprovedDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public int? ApprovedUnits { get; set; }
    public int UsedUnits { get; set; }
    public string? DenialReason { get; set; }
}
