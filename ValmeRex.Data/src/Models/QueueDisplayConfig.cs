namespace ValmeRex.Data.Models;

/// <summary>
/// One waiting-room display, optionally tied to a booking resource.
/// </summary>
public class QueueDisplayConfig : BaseEntity
{
    public string DisplayName { get; set; } = string.Empty;
    public Guid? ResourceId { get; set; }
    public virtual BookingResource? Resource { get; set; }
    public bool ShowEstimatedWait { get; set; }
    public bool AutoCallEnabled { get; set; }
    public string? AnnouncementText { get; set; }
    public int SortOrder { get; set; }
}
