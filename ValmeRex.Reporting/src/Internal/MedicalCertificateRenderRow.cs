/*
 * Flat values of one medical certificate for the report; number, patient, diagnosis and content
 * default to empty, while the period dates and NumberOfDays are nullable.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// The certificate row of the medical certificate report.
/// </summary>
internal class MedicalCertificateRenderRow
{
    public string CertificateNumber { get; set; } = string.Empty;
    public string PatientName { get; set; } = string.Empty;
    public string? IssuedByName { get; set; }
    /// <summary>
    /// A TypeName of exactly SickLeave becomes Sick leave under ReportLocalizer.TranslateValues for
    /// any language but ar, and its Arabic word for ar.
    /// </summary>
    public string? TypeName { get; set; }
    public string? StatusName { get; set; }
    public DateTime IssuedDate { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int? NumberOfDays { get; set; }
    public string Diagnosis { get; set; } = string.Empty;
    public string? Recommendations { get; set; }
    public string Content { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
