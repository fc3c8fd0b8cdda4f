/*
 * Writes audit log entries to the ClinicDbContext and reads them back as filtered pages, matching
 * counts and summary statistics. Action names come in as strings and are parsed into the
 * AuditAction enum, both when logging and when filtering. GetLogsAsync and GetTotalCountAsync
 * build the same filter chain, so a caller can page with one and size the pager with the other.
 * None of the methods catch exceptions, so database errors reach the caller.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class AuditService : IAuditService
{
    private readonly ClinicDbContext _context;

    public AuditService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task LogAsync(Guid? userId, string? userName, string action, string? entityType, Guid? entityId, string? description, string? oldValues = null, string? newValues = null, string? ipAddress = null)
    {
        // The id and timestamp are set here; an action string that does not parse as AuditAction
        // is recorded as Update rather than rejected.
        var log = new AuditLog
        {
            Id = Guid.NewGuid(),
            UserId = userId,
            UserName = userName,
            Action = Enum.TryParse<AuditAction>(action, out var act) ? act : AuditAction.Update,
            EntityType = entityType,
            EntityId = entityId,
            Description = description,
            OldValues = oldValues,
            NewValues = newValues,
            IpAddress = ipAddress,
            Timestamp = DateTime.UtcNow
        };

        _context.Set<AuditLog>().Add(log);
        await _context.SaveChangesAsync();
    }

    public async Task<List<AuditLogDto>> GetLogsAsync(AuditFilterDto filter)
    {
        var query = _context.Set<AuditLog>().AsQueryable();

        // Each supplied filter narrows the query further, so all given conditions must hold
        // together.
        if (filter.UserId.HasValue)
            query = query.Where(a => a.UserId == filter.UserId);
        if (!string.IsNullOrEmpty(filter.EntityType))
            query = query.Where(a => a.EntityType == filter.EntityType);
        // An action string that does not parse adds no filter at all, so it returns every action
        // instead of nothing.
        if (!string.IsNullOrEmpty(filter.Action) && Enum.TryParse<AuditAction>(filter.Action, out var action))
            query = query.Where(a => a.Action == action);
        // Both date bounds are inclusive and compared against the values exactly as passed.
        if (filter.FromDate.HasValue)
            query = query.Where(a => a.Timestamp >= filter.FromDate.Value);
        if (filter.ToDate.HasValue)
            query = query.Where(a => a.Timestamp <= filter.ToDate.Value);

        // Page is 1-based: Page 3 with PageSize 20 skips 40 rows and takes the next 20, newest
        // first.
        return await query
            .OrderByDescending(a => a.Timestamp)
            .Skip((filter.Page - 1) * filter.PageSize)
            .Take(filter.PageSize)
            .Select(a => new AuditLogDto
            {
                Id = a.Id,
                UserId = a.UserId,
                UserName = a.UserName,
                Action = a.Action.ToString(),
                EntityType = a.EntityType,
                EntityId = a.EntityId,
                Description = a.Description,
                OldValues = a.OldValues,
                NewValues = a.NewValues,
                IpAddress = a.IpAddress,
                Timestamp = a.Timestamp
            })
            .ToListAsync();
    }

    public async Task<AuditStatisticsDto> GetStatisticsAsync(DateTime? fromDate = null, DateTime? toDate = null)
    {
        // With no bounds the window is the last 30 days up to now; the upper bound is widened
        // through DateRanges.EndOfDay before querying.
        var from = fromDate ?? DateTime.UtcNow.AddDays(-30);
        var to = toDate ?? DateTime.UtcNow;
        var today = DateTime.UtcNow.Date;

        // All rows in the window are loaded into memory, and every figure below is computed from
        // that list.
        var logs = await _context.Set<AuditLog>()
            .Where(a => a.Timestamp >= from && a.Timestamp <= DateRanges.EndOfDay(to))
            .ToListAsync();

        // Today is taken as the UTC date and is only counted within the loaded window, so a window
        // ending before today gives zero.
        var todayLogs = logs.Where(a => a.Timestamp.Date == today).ToList();

        // UniqueUsers ignores entries without a user, ActionsByEntity skips empty entity types,
        // and RecentActivity keeps the ten newest entries without old or new values or IP address.
        return new AuditStatisticsDto
        {
            TotalActions = logs.Count,
            TodayActions = todayLogs.Count,
            UniqueUsers = logs.Where(a => a.UserId != null).Select(a => a.UserId).Distinct().Count(),
            ActionsByType = logs.GroupBy(a => a.Action.ToString()).ToDictionary(g => g.Key, g => g.Count()),
            ActionsByEntity = logs.Where(a => !string.IsNullOrEmpty(a.EntityType)).GroupBy(a => a.EntityType!).ToDictionary(g => g.Key, g => g.Count()),
            RecentActivity = logs.OrderByDescending(a => a.Timestamp).Take(10).Select(a => new AuditLogDto
            {
                Id = a.Id,
                UserId = a.UserId,
                UserName = a.UserName,
                Action = a.Action.ToString(),
                EntityType = a.EntityType,
                EntityId = a.EntityId,
                Description = a.Description,
                Timestamp = a.Timestamp
            }).ToList()
        };
    }

    /// <summary>
    /// Repeats the filters of GetLogsAsync without paging; both chains must be changed together or
    /// the total will not match the pages.
    /// </summary>
    public async Task<int> GetTotalCountAsync(AuditFilterDto filter)
    {
        var query = _context.Set<AuditLog>().AsQueryable();

        if (filter.UserId.HasValue)
            query = query.Where(a => a.UserId == filter.UserId);
        if (!string.IsNullOrEmpty(filter.EntityType))
            query = query.Where(a => a.EntityType == filter.EntityType);
        if (!string.IsNullOrEmpty(filter.Action) && Enum.TryParse<AuditAction>(filter.Action, out var action))
            query = query.Where(a => a.Action == action);
        if (filter.FromDate.HasValue)
            query = query.Where(a => a.Timestamp >= filter.FromDate.Value);
        if (filter.ToDate.HasValue)
            query = query.Where(a => a.Timestamp <= filter.ToDate.Value);

        return await query.CountAsync();
    }
}
