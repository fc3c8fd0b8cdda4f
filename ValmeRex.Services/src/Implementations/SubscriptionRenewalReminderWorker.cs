using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Tells a paying clinic that its subscription is ending, while there is still time to pay.
///
/// The worker sends a notice 7 days before the period ends and a final one 1 day before. It compares
/// the sent mark with the reminder point, so each reminder point goes out once per period. If a send
/// fails, the next sweep tries again.
///
/// Subscriptions that carry a Stripe subscription id are skipped.
/// </summary>
public sealed class SubscriptionRenewalReminderWorker : BackgroundService
{
    /// <summary>How long before the period ends a reminder is sent — the week out, and the last day.</summary>
    public static readonly int[] ReminderDays = [7, 1];

    /// <summary>
    /// An hour of wait between sweeps.
    /// </summary>
    private static readonly TimeSpan Interval = TimeSpan.FromHours(1);

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<SubscriptionRenewalReminderWorker> _logger;

    public SubscriptionRenewalReminderWorker(IServiceScopeFactory scopeFactory, ILogger<SubscriptionRenewalReminderWorker> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // The first sweep waits three minutes after startup. A stop during that wait ends the
            // worker quietly.
            await Task.Delay(TimeSpan.FromMinutes(3), stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        var timer = new PeriodicTimer(Interval);
        try
        {
            do
            {
                // Any failure except cancellation is logged and the loop carries on. A
                // cancellation ends the worker.
                try
                {
                    // A new scope for each sweep gives each sweep its own DbContext.
                    using var scope = _scopeFactory.CreateScope();
                    var context = scope.ServiceProvider.GetRequiredService<ServerDbContext>();
                    var email = scope.ServiceProvider.GetRequiredService<IEmailSender>();
                    var links = scope.ServiceProvider.GetRequiredService<IOptions<TenantInvitationOptions>>().Value;
                    await SendDueRemindersAsync(context, email, links, DateTime.UtcNow, _logger, stoppingToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogError(ex, "Subscription renewal reminders failed.");
                }
            }
            while (await timer.WaitForNextTickAsync(stoppingToken));
        }
        finally
        {
            timer.Dispose();
        }
    }

    /// <summary>
    /// One sweep. It sends every reminder whose point an active clinic has reached and that the clinic
    /// has not yet been sent. Returns how many emails were sent.
    /// </summary>
    public static async Task<int> SendDueRemindersAsync(ServerDbContext context, IEmailSender email,
        TenantInvitationOptions publicAddress, DateTime now, ILogger logger, CancellationToken cancellationToken)
    {
        // Nothing is marked while email is off. Once it is set up, the latest reached point is
        // still sent if the period hasn't ended.
        if (!email.IsConfigured)
            return 0;

        // Periods that end between now and the earliest reminder point.
        var horizon = now.AddDays(ReminderDays.Max());

        // Rows with no period end fail the range test, which is why CurrentPeriodEnd is
        // dereferenced below.
        var subscriptions = await context.TenantSubscriptions
            .Include(s => s.SubscriptionPlan)
            .Include(s => s.Tenant)
            .Where(s => !s.IsDeleted
                && s.Status == SubscriptionStatus.Active
                && (s.StripeSubscriptionId == null || s.StripeSubscriptionId == "")
                && s.CurrentPeriodEnd > now
                && s.CurrentPeriodEnd <= horizon)
            .ToListAsync(cancellationToken);

        var sent = 0;
        foreach (var subscription in subscriptions)
        {
            var plan = subscription.SubscriptionPlan;
            if (plan is null || !PaymobBillingService.Collects(plan))
                continue;

            var tenant = subscription.Tenant;
            if (tenant is null || !tenant.IsActive || tenant.IsDeleted)
                continue;

            // Say the period ends at T. At T-3 days, due is T-7. From T-1 on, due is T-1. A clinic
            // first seen within the last day gets only the final reminder.
            var due = ReminderPoint(subscription.CurrentPeriodEnd!.Value, now);
            // One mark covers both points. A mark set after T-7 is still earlier than T-1, so the
            // final reminder goes out. A null mark compares false, so the reminder is sent.
            if (due is null || subscription.RenewalReminderSentAt >= due)
                continue;

            var owner = await ClinicAdministrators.FindOwnerAsync(context, tenant.Id, cancellationToken);
            if (owner is not { Email.Length: > 0 })
                continue;

            var link = TenantInvitationLinks.PublicUrl(publicAddress.PublicBaseUrl, $"/subscription/{tenant.Id}");
            var message = SubscriptionRenewalEmail.Create(owner.Email, tenant.Name, plan.Name, subscription.CurrentPeriodEnd!.Value, link);
            var result = await email.SendAsync(message, cancellationToken);
            if (!result.Valid)
            {
                logger.LogWarning("Renewal reminder for clinic {TenantId} failed: {Error}", tenant.Id, result.GetErrorMessage());
                continue;
            }

            // The mark is at or after due, so this point is not sent again. Saving per clinic
            // keeps earlier sends marked if a later one throws.
            subscription.RenewalReminderSentAt = now;
            await context.SaveChangesAsync(cancellationToken);
            sent++;
        }

        return sent;
    }

    /// <summary>
    /// The latest reminder point already reached. Returns null while no reminder point has been reached.
    /// </summary>
    private static DateTime? ReminderPoint(DateTime periodEnd, DateTime now) => ReminderDays
        .Select(days => periodEnd.AddDays(-days))
        .Where(point => point <= now)
        .Cast<DateTime?>()
        .Max();
}
