namespace ValmeRex.Services.DTOs;

/// <summary>
/// One dashboard activity line. Type is "Patient", "Booking" or "Examination"; Subject is the
/// patient name the UI puts in its localized text.
/// </summary>
public class RecentActivityDto
{
    public string Type { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? Subject { get; set; }
    public string Icon { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
}
