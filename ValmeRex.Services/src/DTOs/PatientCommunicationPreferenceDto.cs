/*
 * A patient's contact preferences: channel and language, per-category opt-ins and optional quiet
 * hours.
 */
namespace ValmeRex.Services.DTOs;

public class PatientCommunicationPreferenceDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    /// <summary>
    /// Defaults to SMS and "en", and every Allow flag starts false.
    /// </summary>
    public string PreferredChannel { get; set; } = "SMS";
    public string PreferredLanguage { get; set; } = "en";
    public bool AllowAppointmentReminders { get; set; }
    public bool AllowLabResultNotifications { get; set; }
    public bool AllowHealthTips { get; set; }
    public bool AllowBillingNotifications { get; set; }
    public bool AllowSurveyInvitations { get; set; }
    public string? QuietHoursStart { get; set; }
    public string? QuietHoursEnd { get; set; }
    public string? Notes { get; set; }
}
