/*
 * Holds three shapes of room use: a read view of one occupancy entry, a create/update input, and a
 * per-room summary of today's slot use. The input also carries optional booking and employee
 * links, which the read view does not return.
 */
namespace ValmeRex.Services.DTOs;

public class RoomUtilizationDto
{
    public Guid Id { get; set; }
    public string RoomName { get; set; } = string.Empty;
    public string? RoomType { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool IsOccupied { get; set; }
    public string? Notes { get; set; }
}

public class RoomUtilizationCreateUpdateDto
{
    /// <summary>
    /// Id is nullable on the input, while the read view always has one.
    /// </summary>
    public Guid? Id { get; set; }
    public string RoomName { get; set; } = string.Empty;
    public string? RoomType { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? EmployeeId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Slot use of one room today.
/// </summary>
public class ResourceUtilizationDto
{
    public Guid RoomId { get; set; }
    public string RoomName { get; set; } = string.Empty;
    public string RoomType { get; set; } = string.Empty;
    public int TotalSlots { get; set; }
    public int UsedSlots { get; set; }
    public decimal UtilizationRate { get; set; }
    public int BookingsToday { get; set; }
}
