/*
 * A filter for querying audit logs, and a summary of audit activity with counts and recent
 * entries.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AuditFilterDto
{
    public Guid? UserId { get; set; }
    public string? EntityType { get; set; }
    public string? Action { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    /// <summary>
    /// Page defaults to 1, but PageSize has no initializer and is 0 until set; the other filter
    /// fields are all nullable.
    /// </summary>
    public int Page { get; set; } = 1;
    public int PageSize { get; set; }
}

public class AuditStatisticsDto
{
    public int TotalActions { get; set; }
    public int TodayActions { get; set; }
    public int UniqueUsers { get; set; }
    /// <summary>
    /// Both dictionaries and the activity list start empty, so they are never null unless
    /// reassigned.
    /// </summary>
    public Dictionary<string, int> ActionsByType { get; set; } = new();
    public Dictionary<string, int> ActionsByEntity { get; set; } = new();
    public List<AuditLogDto> RecentActivity { get; set; } = new();
}
