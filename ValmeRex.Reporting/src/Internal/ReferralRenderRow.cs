/*
 * Flat values of one referral for the letter; number, direction, reason, priority and status
 * default to empty, while the external party details, expiry and appointment date may be null.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// The referral row of the referral letter.
/// </summary>
internal class ReferralRenderRow
{
    public string ReferralNumber { get; set; } = string.Empty;
    public string? PatientName { get; set; }
    public string? PatientPhone { get; set; }
    public string? ReferringDoctorName { get; set; }
    /// <summary>
    /// A Direction of exactly Outgoing or Incoming is among the values
    /// ReportLocalizer.TranslateValues translates; any other casing is left as written.
    /// </summary>
    public string Direction { get; set; } = string.Empty;
    public string? ExternalDoctorName { get; set; }
    public string? ExternalClinicName { get; set; }
    public string? ExternalContact { get; set; }
    public string? Specialty { get; set; }
    public DateTime ReferralDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string? ClinicalNotes { get; set; }
    public string? Diagnosis { get; set; }
    public string Priority { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime? AppointmentDate { get; set; }
}
