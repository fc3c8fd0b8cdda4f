/*
 * Flat values of one e-prescription for the report; the number and status name default to empty so
 * they are never null, while the names, SentDate, pharmacy details and notes may be null.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Header row of the e-prescription report.
/// </summary>
internal class EPrescriptionRenderRow
{
    public string PrescriptionNumber { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? PrescribedByName { get; set; }
    public string StatusName { get; set; } = string.Empty;
    public DateTime PrescribedDate { get; set; }
    public DateTime? SentDate { get; set; }
    public string? PharmacyName { get; set; }
    public string? PharmacyPhone { get; set; }
    public bool IsControlledSubstance { get; set; }
    public string? Notes { get; set; }
}
