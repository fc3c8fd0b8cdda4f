using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// One patient matched to a caller's phone number, with the number that matched, whether the match
/// was exact, the next booking and the last visit.
/// </summary>
public class CallerMatchDto
{
    public Guid PatientId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int Age { get; set; }
    public string MatchedPhone { get; set; } = string.Empty;
    public bool IsExactMatch { get; set; }
    /// <summary>
    /// UpcomingBookingId is a non-nullable Guid, so it holds Guid.Empty when unset, while the
    /// booking's date fields are null in that case.
    /// </summary>
    public Guid UpcomingBookingId { get; set; }
    public DateTime? UpcomingBookingDate { get; set; }
    public DateTime? UpcomingBookingStart { get; set; }
    public int UpcomingBookingNumber { get; set; }
    public DateTime? LastVisitDate { get; set; }
}
