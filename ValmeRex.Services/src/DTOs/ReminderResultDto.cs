namespace ValmeRex.Services.DTOs;

/// <summary>
/// The outcome of one reminder send run.
/// </summary>
public class ReminderResultDto
{
    public int TotalReminders { get; set; }
    public int SentSuccessfully { get; set; }
    public int Failed { get; set; }
    public List<string> Errors { get; set; } = new();
}
