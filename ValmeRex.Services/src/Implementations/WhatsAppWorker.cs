/*
 * Runs a background loop that starts 30 seconds after host start and then runs every 15 seconds.
 * Each cycle finds the clinics that have unprocessed webhook events or may send messages. For each
 * such clinic it opens a fresh DI scope, sets that clinic as the tenant, and processes pending
 * webhook events. If the clinic may send, it then queues booking messages and sends the outbox.
 * The booking scan is throttled per clinic through an in-memory dictionary shared across cycles.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace ValmeRex.Services.Implementations;

public sealed class WhatsAppWorker : BackgroundService
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(15);

    // Booking scans run less often than the outbox: every five minutes per clinic.
    private static readonly TimeSpan BookingScanInterval = TimeSpan.FromMinutes(5);

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<WhatsAppWorker> _logger;
    /// <summary>
    /// This holds the last booking scan time per clinic. It lives only in memory, so after a
    /// restart the first cycle scans every sending clinic.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastBookingScan = new();

    public WhatsAppWorker(IServiceScopeFactory scopeFactory, ILogger<WhatsAppWorker> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Give the host a moment to finish starting before the first pass.
        await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);

        // The do-while runs the first cycle at once. PeriodicTimer folds ticks missed during a
        // long cycle into one, so cycles never pile up.
        using var timer = new PeriodicTimer(Interval);
        do
        {
            try
            {
                await RunCycleAsync(stoppingToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Logging instead of rethrowing keeps one failed cycle from ending the loop.
                // Cancellation still ends it, as does the timer wait throwing once the token is
                // cancelled.
                _logger.LogError(ex, "The WhatsApp worker cycle failed.");
            }
        }
        while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    public async Task RunCycleAsync(CancellationToken cancellationToken)
    {
        // Find the clinics that need a pass.
        List<Guid> withEvents, sending;
        using (var scope = _scopeFactory.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<ClinicDbContext>();
            // Only events with fewer than 5 attempts count, so a clinic whose events have all
            // reached 5 attempts is no longer selected for them.
            withEvents = await context.WhatsAppWebhookEvents.IgnoreQueryFilters()
                .Where(e => !e.IsDeleted && e.ProcessedAt == null && e.Attempts < 5 && e.TenantId != null)
                .Select(e => e.TenantId!.Value)
                .Distinct()
                .ToListAsync(cancellationToken);

            // A clinic with a connected number but no add-on gets no booking messages, yet any
            // webhook event still has to be stored and closed out. Those two sets stay apart.
            var connected = await context.WhatsAppAccounts.IgnoreQueryFilters()
                .Where(a => !a.IsDeleted && a.TenantId != null && a.Status != Data.Models.WhatsAppAccountStatus.Disconnected)
                .Select(a => a.TenantId!.Value)
                .Distinct()
                .ToListAsync(cancellationToken);

            var withAddOn = await scope.ServiceProvider.GetRequiredService<IAddOnService>()
                .GetTenantsWithActiveAddOnAsync("whatsapp", cancellationToken);

            // If connected is {A, B} and the add-on set is {B, C}, then sending is {B}. If A has
            // pending events, it is still processed but cannot send.
            sending = connected.Intersect(withAddOn).ToList();
        }

        // The union visits each clinic once, even when it has events and can also send.
        foreach (var tenantId in withEvents.Union(sending))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await RunForClinicAsync(tenantId, sending.Contains(tenantId), cancellationToken);
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogError(ex, "WhatsApp processing failed for clinic {TenantId}.", tenantId);
            }
        }
    }

    // Everything for one clinic runs in that clinic's own context, so the query filters select
    // its rows and every write stamps its tenant.
    private async Task RunForClinicAsync(Guid tenantId, bool canSend, CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        // GetService, unlike GetRequiredService, lets a missing registration be logged and skipped
        // instead of throwing for every clinic.
        var accessor = scope.ServiceProvider.GetService<TenantAccessor>();
        if (accessor is null)
        {
            _logger.LogError("The WhatsApp worker needs TenantAccessor registered in the host.");
            return;
        }
        accessor.SetTenant(tenantId, null);

        var services = scope.ServiceProvider;
        // Webhook events are processed for every selected clinic before the send check, including
        // clinics without the add-on.
        await services.GetRequiredService<WhatsAppWebhookProcessor>().ProcessPendingAsync(cancellationToken);

        if (!canSend)
        {
            return;
        }

        var now = DateTime.UtcNow;
        // A clinic with no entry is scanned at once. With a last scan at 10:00, a cycle at 10:04
        // skips the scan and one at 10:05 runs it.
        if (!_lastBookingScan.TryGetValue(tenantId, out var lastScan) || now - lastScan >= BookingScanInterval)
        {
            await services.GetRequiredService<WhatsAppBookingNotifier>().QueueDueMessagesAsync(cancellationToken);
            // The time is recorded only after the scan succeeds, so a throwing scan is retried on
            // the next cycle rather than five minutes later.
            _lastBookingScan[tenantId] = now;
        }

        // The outbox is sent on every cycle for sending clinics, roughly every 15 seconds,
        // independent of the booking throttle.
        await services.GetRequiredService<WhatsAppOutbox>().SendDueAsync(cancellationToken);
    }
}
