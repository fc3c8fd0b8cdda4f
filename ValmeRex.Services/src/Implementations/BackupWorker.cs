using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Runs scheduled backups for every active clinic. Each cycle it enumerates
/// the clinics, scopes a service provider to each one and lets the backup
/// service process that clinic's due backups.
/// </summary>
public sealed class BackupWorker : BackgroundService
{
    /// <summary>
    /// Time between the start of one cycle and the next tick. A cycle that runs longer delays the
    /// next one, and missed ticks do not pile up.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(30);
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<BackupWorker> _logger;

    public BackupWorker(IServiceScopeFactory scopeFactory, ILogger<BackupWorker> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Stagger startup so a host restart doesn't immediately run every clinic's job.
        try { await Task.Delay(TimeSpan.FromMinutes(2), stoppingToken); }
        catch (OperationCanceledException) { return; }

        // The do/while runs the first cycle straight after the startup delay, then once per timer
        // tick.
        using var timer = new PeriodicTimer(Interval);
        do
        {
            // Cancellation is not caught here, so shutdown ends the loop. Any other failure is
            // logged and the next tick tries again.
            try { await RunCycleAsync(stoppingToken); }
            catch (Exception ex) when (ex is not OperationCanceledException) { _logger.LogError(ex, "Backup cycle failed."); }
        }
        while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    public async Task RunCycleAsync(CancellationToken cancellationToken)
    {
        // Enumerate clinics. Tenants carry a query filter so a tenant-scoped
        // context would see only itself; IgnoreQueryFilters on a fresh scope
        // sees every clinic.
        List<Guid> tenantIds;
        // The ids are loaded into a list so this scope and its context can be disposed before any
        // clinic is processed.
        using (var scope = _scopeFactory.CreateScope())
        {
            tenantIds = await scope.ServiceProvider.GetRequiredService<ServerDbContext>().Tenants
                .IgnoreQueryFilters()
                .AsNoTracking()
                .Where(t => t.IsActive && !t.IsDeleted)
                .Select(t => t.Id)
                .ToListAsync(cancellationToken);
        }

        foreach (var tenantId in tenantIds)
        {
            try
            {
                // Each clinic gets its own scope, so the tenant set below and any scoped context
                // cannot leak from one clinic to the next.
                using var scope = _scopeFactory.CreateScope();

                var tenant = scope.ServiceProvider.GetService<TenantAccessor>();
                if (tenant is null) return;
                // The tenant must be set before the backup service is resolved and run, so that it
                // works on this clinic's data.
                tenant.SetTenant(tenantId, null);

                await scope.ServiceProvider.GetRequiredService<IBackupService>().ProcessScheduledBackupsAsync();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Automatic backup failed for clinic {TenantId}.", tenantId);
            }
        }
    }
}
