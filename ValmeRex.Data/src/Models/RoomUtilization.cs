namespace ValmeRex.Data.Models;

/// <summary>
/// One use of a room from StartTime to EndTime (UTC); an open EndTime means the room is still in use.
/// </summary>
public class RoomUtilization : BaseEntity
{
    public string RoomName { get; set; } = string.Empty;
    public string? RoomType { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? EmployeeId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string? Notes { get; set; }
}
