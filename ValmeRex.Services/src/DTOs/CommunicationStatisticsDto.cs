/*
 * Summary counts of sent messages, with a delivery rate and breakdowns by type and by category.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CommunicationStatisticsDto
{
    public int TotalSent { get; set; }
    public int TotalDelivered { get; set; }
    public int TotalFailed { get; set; }
    public int TotalScheduled { get; set; }
    public int TodaySent { get; set; }
    public decimal DeliveryRate { get; set; }
    /// <summary>
    /// Both dictionaries have no initializer, so they are null unless assigned.
    /// </summary>
    public Dictionary<string, int> ByType { get; set; }
    public Dictionary<string, int> ByCategory { get; set; }
}
