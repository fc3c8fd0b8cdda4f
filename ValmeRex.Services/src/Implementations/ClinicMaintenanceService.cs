/*
 * Hosted background worker that waits one minute after startup, then runs maintenance on the
 * clinic database every hour. Each run expires overdue active patient packages, cancels telehealth
 * sessions still scheduled more than two hours after they were created, and deactivates discounts
 * past their end date. A run gets its own DI scope and ClinicDbContext, loads the matching rows
 * with query filters bypassed, changes them in memory, and commits everything with one
 * SaveChangesAsync.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Implementations;

public class ClinicMaintenanceService : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<ClinicMaintenanceService> _logger;
    private readonly TimeSpan _interval = TimeSpan.FromHours(1);

    public ClinicMaintenanceService(IServiceScopeFactory scopeFactory, ILogger<ClinicMaintenanceService> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Clinic maintenance service started");
        // PeriodicTimer's first tick comes one full interval after it is created, so the first run
        // happens about 1 minute + 1 hour after start.
        await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);

        using var timer = new PeriodicTimer(_interval);
        // When the token is cancelled, this wait throws OperationCanceledException instead of
        // returning false, which ends the loop and the service.
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                // The exception filter lets cancellation propagate and stop the service. Any other
                // failure is logged, and the loop waits for the next tick.
                await RunMaintenanceTasksAsync(stoppingToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Error running clinic maintenance tasks");
            }
        }
    }

    private async Task RunMaintenanceTasksAsync(CancellationToken ct)
    {
        _logger.LogInformation("Running clinic maintenance tasks");
        // A new scope per run gives each pass a fresh, short-lived DbContext. The scope is
        // disposed when the method returns.
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ClinicDbContext>();
        // One captured timestamp is used for every comparison and every ModifiedAt, so all rows
        // changed in a run share the same time.
        var now = DateTime.UtcNow;

        // 1. Expire overdue packages
        // No clinic is selected here, so the clinic filters on packages and sessions would hide every row.
        var expiredPackages = await context.PatientPackages
            .IgnoreQueryFilters()
            .Where(p => p.Status == PackageStatus.Active && p.ExpiryDate < now && !p.IsDeleted)
            .ToListAsync(ct);

        foreach (var pkg in expiredPackages)
        {
            pkg.Status = PackageStatus.Expired;
            pkg.ModifiedAt = now;
        }
        if (expiredPackages.Count > 0)
            _logger.LogInformation("Expired {Count} overdue patient packages", expiredPackages.Count);

        // 2. Cancel stale telehealth sessions (created > 2h ago and still scheduled)
        var staleSessions = await context.TelehealthSessions
            .IgnoreQueryFilters()
            .Where(s => s.Status == TelehealthStatus.Scheduled && s.CreatedAt < now.AddHours(-2) && !s.IsDeleted)
            .ToListAsync(ct);

        foreach (var session in staleSessions)
        {
            session.Status = TelehealthStatus.Cancelled;
            session.ModifiedAt = now;
            // A null note becomes the suffix alone. Later runs do not append it again because the
            // session is no longer Scheduled.
            session.Notes = (session.Notes ?? "") + " [Auto-cancelled: not started in time]";
        }
        if (staleSessions.Count > 0)
            _logger.LogInformation("Auto-cancelled {Count} stale telehealth sessions", staleSessions.Count);

        // 3. Deactivate expired discounts
        // No clinic is selected here, so the clinic filter on Discounts would hide every row.
        var expiredDiscounts = await context.Discounts
            .IgnoreQueryFilters()
            .Where(d => d.IsActive && d.EndDate < now && !d.IsDeleted)
            .ToListAsync(ct);

        foreach (var d in expiredDiscounts)
        {
            d.IsActive = false;
            d.ModifiedAt = now;
        }
        if (expiredDiscounts.Count > 0)
            _logger.LogInformation("Deactivated {Count} expired discounts", expiredDiscounts.Count);

        // Nothing is written before this point, so an exception earlier in the run saves none of
        // its changes.
        await context.SaveChangesAsync(ct);
    }
}
