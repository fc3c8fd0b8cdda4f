/*
 * Manages an employee's links to external calendars and a token-protected subscription feed of
 * their bookings. FindEmployeeIdAsync turns a user id into an employee id. Link listing, adding,
 * unlinking and syncing go through the repository, while feed creation, revocation and reading use
 * the DbContext directly. Creating a feed stores only a hash of a new token and returns a URL that
 * carries the raw token; reading the feed hashes the presented token to find the link, then writes
 * the matching bookings with CalendarFeedWriter. Five of the six public methods turn exceptions
 * into failure results, but GetCalendarFeedAsync does not catch and returns null for any token it
 * rejects.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

public class ExternalCalendarService : IExternalCalendarService
{
    /// <summary>
    /// Marks links that are feed subscriptions, as opposed to external calendar links; feed
    /// creation and feed lookup both filter on it.
    /// </summary>
    public const string FeedProvider = "CalendarFeed";
    /// <summary>
    /// The feed path is prefix + raw token + suffix, for example "/calendar/" + token + ".ics".
    /// </summary>
    public const string FeedPathPrefix = "/calendar/";
    public const string FeedPathSuffix = ".ics";

    private readonly IRepository<ExternalCalendarLink> _repository;
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Only PublicBaseUrl is read from these options, to turn the feed path into an absolute URL.
    /// </summary>
    private readonly TenantInvitationOptions _options;

    public ExternalCalendarService(
        IRepository<ExternalCalendarLink> repository,
        ClinicDbContext context,
        IOptions<TenantInvitationOptions> options)
    {
        _repository = repository;
        _context = context;
        _options = options.Value;
    }

    public async Task<OperationResult<IEnumerable<ExternalCalendarLinkDto>>> GetUserCalendarsAsync(
        Guid userId, CancellationToken cancellationToken = default)
    {
        try
        {
            // A user with no matching employee gets an empty list here, not a failure as in
            // CreateCalendarFeedAsync.
            var employeeId = await FindEmployeeIdAsync(userId, cancellationToken);
            if (employeeId is null)
                return OperationResult<IEnumerable<ExternalCalendarLinkDto>>.Success(
                    Array.Empty<ExternalCalendarLinkDto>());

            // Employee is included so MapCalendarToDto can fill EmployeeName. Disabled links are
            // hidden, but enabled feed links also appear, because Provider is not filtered.
            var calendars = await _repository.Query()
                .Include(c => c.Employee)
                .Where(c => c.EmployeeId == employeeId && c.SyncEnabled)
                .OrderByDescending(c => c.CreatedAt)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<ExternalCalendarLinkDto>>.Success(
                calendars.Select(MapCalendarToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ExternalCalendarLinkDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ExternalCalendarLinkDto>> LinkCalendarAsync(
        ExternalCalendarLinkDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = new ExternalCalendarLink
            {
                EmployeeId = dto.EmployeeId,
                Provider = dto.Provider,
                SyncDirection = dto.SyncDirection ?? "Bidirectional",
                SyncEnabled = true
            };

            var created = await _repository.AddAsync(entity, cancellationToken);
            return OperationResult<ExternalCalendarLinkDto>.Success(MapCalendarToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<ExternalCalendarLinkDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> UnlinkCalendarAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity is null)
            {
                var nf = new OperationResult();
                nf.AddNotFoundError(nameof(ExternalCalendarLink));
                return nf;
            }
            // Unlinking only disables the row. It then drops out of GetUserCalendarsAsync, but a
            // second unlink still finds it and succeeds.
            entity.SyncEnabled = false;
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<ExternalCalendarLinkDto>> SyncCalendarAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity is null)
            {
                var nf = new OperationResult<ExternalCalendarLinkDto>();
                nf.AddNotFoundError(nameof(ExternalCalendarLink));
                return nf;
            }
            // No data is exchanged with any external calendar here; syncing only stamps the times
            // and returns the mapped row.
            entity.LastSyncDate = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;
            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<ExternalCalendarLinkDto>.Success(MapCalendarToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<ExternalCalendarLinkDto>.Failure(ex.Message);
        }
    }

    // --- Calendar feed subscription ---

    public async Task<OperationResult<CalendarFeedDto>> CreateCalendarFeedAsync(
        Guid userId, CancellationToken cancellationToken = default)
    {
        try
        {
            var employeeId = await FindEmployeeIdAsync(userId, cancellationToken);
            // This is a failure rather than an empty result, because a feed must belong to an
            // employee.
            if (employeeId is null)
                return OperationResult<CalendarFeedDto>.Failure(
                    "Your account is not linked to a staff member");

            // Disable any existing feed so only one subscription URL is live.
            var now = DateTime.UtcNow;
            // The disabled rows stay tracked and are saved by the same SaveChangesAsync as the new
            // feed, so the old feeds are switched off and the new one is added in one save.
            foreach (var old in await _context.ExternalCalendarLinks
                         .Where(c => !c.IsDeleted && c.EmployeeId == employeeId
                                     && c.Provider == FeedProvider && c.SyncEnabled)
                         .ToListAsync(cancellationToken))
            {
                old.SyncEnabled = false;
                old.ModifiedAt = now;
            }

            // Only the hash is persisted in ExternalCalendarId. The raw token exists only in the
            // returned URL, so a lost URL cannot be rebuilt, only replaced by calling this method
            // again.
            var token = TenantInvitationLinks.CreateToken();
            var feed = new ExternalCalendarLink
            {
                EmployeeId = employeeId.Value,
                Provider = FeedProvider,
                ExternalCalendarId = TenantInvitationLinks.HashToken(token),
                SyncDirection = "ToExternal",
                SyncEnabled = true
            };
            _context.ExternalCalendarLinks.Add(feed);
            await _context.SaveChangesAsync(cancellationToken);

            var path = FeedPathPrefix + token + FeedPathSuffix;
            return OperationResult<CalendarFeedDto>.Success(new CalendarFeedDto
            {
                Id = feed.Id,
                Url = TenantInvitationLinks.PublicUrl(_options.PublicBaseUrl, path)
            });
        }
        catch (Exception ex)
        {
            return OperationResult<CalendarFeedDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> RevokeCalendarFeedAsync(
        Guid userId, Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var employeeId = await FindEmployeeIdAsync(userId, cancellationToken);
            // Scoping the lookup by employee limits revocation to the caller's own links. An
            // unknown user and a foreign id both come back as not found. Provider is not checked,
            // so any of the caller's links can be disabled this way.
            var feed = employeeId is null ? null : await _context.ExternalCalendarLinks
                .FirstOrDefaultAsync(c => c.Id == id && !c.IsDeleted && c.EmployeeId == employeeId,
                    cancellationToken);
            if (feed is null)
            {
                var nf = new OperationResult();
                nf.AddNotFoundError(nameof(ExternalCalendarLink));
                return nf;
            }

            feed.SyncEnabled = false;
            feed.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    // The feed is unauthenticated, so the bearer capability token is the access
    // secret; only its hash is stored.
    /// <summary>
    /// Range published to a subscribed feed: bookings from 30 days back
    /// to 180 days ahead of today.
    /// </summary>
    private static readonly TimeSpan FeedPast = TimeSpan.FromDays(30);
    private static readonly TimeSpan FeedAhead = TimeSpan.FromDays(180);

    public async Task<string?> GetCalendarFeedAsync(string token, CancellationToken cancellationToken = default)
    {
        // A malformed token and an unknown token both return null, so the caller cannot tell them
        // apart.
        if (!TenantInvitationLinks.IsWellFormed(token)) return null;
        var hash = TenantInvitationLinks.HashToken(token);
        // Query filters are bypassed, so the match rests only on the hash, Provider, SyncEnabled
        // and the explicit IsDeleted check. The bookings query below therefore restricts by the
        // link's TenantId itself.
        var link = await _context.ExternalCalendarLinks.IgnoreQueryFilters()
            .Include(c => c.Employee)
            .FirstOrDefaultAsync(c => c.ExternalCalendarId == hash && c.Provider == FeedProvider
                                      && c.SyncEnabled && !c.IsDeleted, cancellationToken);
        if (link is null) return null;

        // DateTime.Today is the server's local date. Both ends are inclusive, so the window covers
        // 30 days back through 180 days ahead, 211 calendar days in all.
        var today = DateTime.Today;
        var from = today - FeedPast;
        var until = today + FeedAhead;

        // The projection loads only the fields the feed needs, without tracking. PatientName is
        // null when a booking has no patient.
        var bookings = await _context.Bookings.IgnoreQueryFilters().AsNoTracking()
            .Where(b => b.TenantId == link.TenantId && b.DoctorEmployeeId == link.EmployeeId && !b.IsDeleted
                        && b.Date >= from && b.Date <= until)
            .OrderBy(b => b.Date).ThenBy(b => b.StartDate)
            .Select(b => new
            {
                b.Id, b.Date, b.StartDate, b.EndDate, b.DurationMinutes,
                b.IsAbsent, b.Number,
                Updated = b.ModifiedAt ?? b.CreatedAt,
                PatientName = b.Patient != null ? b.Patient.Name : null
            })
            .ToListAsync(cancellationToken);

        // Every feed fetch writes to the database, because it records the read as the link's
        // LastSyncDate.
        link.LastSyncDate = DateTime.UtcNow;
        await _context.SaveChangesAsync(cancellationToken);

        IEnumerable<CalendarFeedWriter.Appointment> appointments = bookings.Select(b =>
        {
            // The planned duration wins, else EndDate when present and sane, else the default.
            int minutes = b.DurationMinutes ?? (b.StartDate != null && b.EndDate != null && b.EndDate > b.StartDate
                ? (int)(b.EndDate.Value - b.StartDate.Value).TotalMinutes
                : DefaultDurationMinutes);
            return new CalendarFeedWriter.Appointment(
                b.Id, b.Date, b.StartDate, minutes,
                (b.PatientName ?? $"#{b.Number}") + (b.IsAbsent ? " (absent)" : string.Empty),
                b.Updated);
        });

        // The calendar is named after the employee, or "Appointments" when Employee is not loaded.
        return CalendarFeedWriter.Write(link.Employee?.Name ?? "Appointments", appointments);
    }

    /// <summary>
    /// Used when a booking has neither a planned duration nor an end later than its start.
    /// </summary>
    private const int DefaultDurationMinutes = 15;

    /// <summary>
    /// Guid.Empty returns null without querying. Otherwise the first non-deleted employee with that
    /// UserId is used, and with no ordering the choice among several matches is not fixed.
    /// </summary>
    private Task<Guid?> FindEmployeeIdAsync(Guid userId, CancellationToken cancellationToken)
        => userId == Guid.Empty
            ? Task.FromResult<Guid?>(null)
            : _context.Employees.Where(e => e.UserId == userId && !e.IsDeleted)
                .Select(e => (Guid?)e.Id).FirstOrDefaultAsync(cancellationToken);

    /// <summary>
    /// EmployeeName is null whenever Employee was not loaded, as can happen for rows that were just
    /// created or fetched by id.
    /// </summary>
    private static ExternalCalendarLinkDto MapCalendarToDto(ExternalCalendarLink c)
    {
        return new ExternalCalendarLinkDto
        {
            Id = c.Id,
            EmployeeId = c.EmployeeId,
            EmployeeName = c.Employee?.Name,
            Provider = c.Provider,
            SyncDirection = c.SyncDirection,
            SyncEnabled = c.SyncEnabled,
            LastSyncDate = c.LastSyncDate,
            CreatedAt = c.CreatedAt
        };
    }
}
