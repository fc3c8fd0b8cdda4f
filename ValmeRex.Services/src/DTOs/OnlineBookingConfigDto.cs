/*
 * Holds the settings for online booking. These cover whether it is on, whether new patients may
 * book, whether approval is needed, how far ahead and how soon slots may be taken, which pickers
 * are shown, and the messages.
 */
namespace ValmeRex.Services.DTOs;

public class OnlineBookingConfigDto
{
    public bool AllowNewPatients { get; set; }
    /// <summary>
    /// AllowedServicesJson and BlockedTimeSlotsJson carry JSON as text and default to an empty
    /// string rather than null.
    /// </summary>
    public string AllowedServicesJson { get; set; } = string.Empty;
    public string BlockedTimeSlotsJson { get; set; } = string.Empty;
    public string? ConfirmationMessage { get; set; }
    public Guid Id { get; set; }
    public bool IsEnabled { get; set; }
    public int MaxDaysInAdvance { get; set; }
    public int MinHoursInAdvance { get; set; }
    public bool RequireApproval { get; set; }
    public bool ShowDoctorSelection { get; set; }
    public bool ShowServiceSelection { get; set; }
    public string? WelcomeMessage { get; set; }
}
