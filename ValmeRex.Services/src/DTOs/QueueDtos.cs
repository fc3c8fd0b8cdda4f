/*
 * Shapes for a patient waiting queue. QueueCheckInDto and QueueCallDto are inputs that check a
 * booking in and call an entry to a room. QueueEntryDto is the state of one entry, and
 * QueueAwaitingCheckInDto lists bookings that have no entry yet. QueueDisplayDto, QueueStatsDto
 * and the display config shapes feed screens and statistics.
 */
namespace ValmeRex.Services.DTOs;

public class QueueEntryDto
{
    public Guid Id { get; set; }
    public Guid? BookingId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public int QueueNumber { get; set; }
    public DateTime CheckInTime { get; set; }
    /// <summary>
    /// The times after CheckInTime are nullable, so an entry can be read at any stage before it is
    /// called, started or ended.
    /// </summary>
    public DateTime? CalledTime { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>QueueStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>QueuePriority member name.</summary>
    public string Priority { get; set; } = string.Empty;
    public string? AssignedTo { get; set; }
    public string? Room { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Nullable, so an estimate can be left out.
    /// </summary>
    public int? EstimatedWaitMinutes { get; set; }
}

public class QueueCheckInDto
{
    public Guid BookingId { get; set; }
    /// <summary>QueuePriority member name; anything else checks in as Normal.</summary>
    public string? Priority { get; set; }
    public string? Notes { get; set; }
}

public class QueueCallDto
{
    /// <summary>
    /// Names the QueueEntryDto.Id to call; Room and AssignedTo are optional.
    /// </summary>
    public Guid QueueEntryId { get; set; }
    public string? Room { get; set; }
    public string? AssignedTo { get; set; }
}

public class QueueAwaitingCheckInDto
{
    public Guid BookingId { get; set; }
    public int BookingNumber { get; set; }
    public string? PatientName { get; set; }
    public string? PatientCode { get; set; }
    public DateTime? StartDate { get; set; }
}

public class QueueDisplayDto
{
    public List<QueueEntryDto> WaitingPatients { get; set; } = new();
    public List<QueueEntryDto> CalledPatients { get; set; } = new();
    /// <summary>
    /// Nullable, so the display can show no current entry.
    /// </summary>
    public QueueEntryDto? CurrentlyServing { get; set; }
    /// <summary>
    /// A separate count; it is not derived from WaitingPatients here.
    /// </summary>
    public int TotalWaiting { get; set; }
    public int AverageWaitMinutes { get; set; }
    public DateTime LastUpdated { get; set; }
}

public class QueueStatsDto
{
    public int TotalCheckedIn { get; set; }
    public int CurrentlyWaiting { get; set; }
    public int CurrentlyInProgress { get; set; }
    public int Completed { get; set; }
    public int NoShow { get; set; }
    /// <summary>
    /// The averages are doubles here but an int on QueueDisplayDto.
    /// </summary>
    public double AverageWaitMinutes { get; set; }
    public double AverageServiceMinutes { get; set; }
    public List<HourlyQueueDto> HourlyDistribution { get; set; } = new();
}

public class QueueDisplayConfigDto
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public Guid? ResourceId { get; set; }
    /// <summary>
    /// Read only; the create/update shape takes ResourceId without a name.
    /// </summary>
    public string? ResourceName { get; set; }
    public bool ShowEstimatedWait { get; set; }
    public bool AutoCallEnabled { get; set; }
    public string? AnnouncementText { get; set; }
    public int SortOrder { get; set; }
}

public class QueueDisplayConfigCreateUpdateDto
{
    /// <summary>
    /// Nullable, so a request may leave it unset.
    /// </summary>
    public Guid? Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public Guid? ResourceId { get; set; }
    public bool ShowEstimatedWait { get; set; }
    public bool AutoCallEnabled { get; set; }
    public string? AnnouncementText { get; set; }
    public int SortOrder { get; set; }
}
