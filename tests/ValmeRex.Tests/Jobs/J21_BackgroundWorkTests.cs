/*
 * Runs one cycle of each of the server's background workers on demand and checks what it changed:
 * clinic maintenance, the messaging webhook worker, subscription renewal reminders and scheduled
 * backups. Each test creates its own clinic and seeds data inside that tenant's scope through
 * InTenantAsync. It then pulls the live worker out of the server's hosted services, or calls the
 * reminder sweep with a chosen clock, and opens a tenant scope again to check the result. The
 * workers sweep every clinic on the shared server, so the checks filter by the test's own clinic
 * id or owner email rather than counting globally.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Messaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// One cycle of each of the server's four background workers, on the running server's own instances
/// and data (the workers' timers would wait minutes to an hour before their first cycle).
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J21_BackgroundWorkTests(ServerFixture server)
{
    [Fact]
    public async Task Clinic_maintenance_expires_overdue_patient_packages_and_discounts()
    {
        // A fresh clinic starts with no discounts, which lets the Assert.Single on the discount
        // list below find exactly the one created here.
        var clinic = await server.CreateClinicAsync("J21 Maintenance");
        var (expiring, lasting) = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The discount is still marked active but its end date was yesterday, so it is past
            // due for the maintenance cycle to switch off.
            Assert.True((await sp.GetRequiredService<IDiscountService>().CreateDiscountAsync(new DiscountDto
            {
                Code = "J21" + Guid.NewGuid().ToString("N")[..6], Name = "Ended", Type = nameof(DiscountType.Percentage), Value = 5m, IsActive = true,
                EndDate = DateTime.Today.AddDays(-1)
            })).Valid);
            var patient = await sp.GetRequiredService<IPatientService>().CreatePatientAsync(new PatientCreateUpdateDto
            {
                Name = "Package Patient " + Guid.NewGuid().ToString("N")[..6], BirthDate = new DateTime(1985, 5, 5), Phone01 = "01005556666"
            });
            Assert.True(patient.Valid, patient.GetErrorMessage());
            // Both packages go to the same patient. Zero validity days makes the first one overdue
            // at once, while thirty days keeps the second active, so one cycle must tell them
            // apart. The tuple carries the two patient package ids.
            return (await SellPackageAsync(sp, patient.Response!.Id, validityDays: 0), await SellPackageAsync(sp, patient.Response!.Id, validityDays: 30));
        });

        var worker = Worker<ClinicMaintenanceService>();
        // The cycle method is non-public, so it is found by reflection. If it is renamed,
        // GetMethod returns null and the null-forgiving call throws on Invoke.
        var cycle = typeof(ClinicMaintenanceService).GetMethod("RunMaintenanceTasksAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // Invoke returns object. Casting it to Task and awaiting it makes the checks below run
        // only after the whole cycle has finished.
        await (Task)cycle.Invoke(worker, [CancellationToken.None])!;

        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var packages = sp.GetRequiredService<ClinicDbContext>().PatientPackages;
            Assert.Equal(PackageStatus.Expired, (await packages.SingleAsync(p => p.Id == expiring)).Status);
            Assert.Equal(PackageStatus.Active, (await packages.SingleAsync(p => p.Id == lasting)).Status);
            // The clinic's only discount must now read as inactive.
            Assert.False(Assert.Single((await sp.GetRequiredService<IDiscountService>().GetAllDiscountsAsync()).Response!).IsActive);
        });
    }

    [Fact]
    public async Task WhatsApp_worker_files_the_received_webhook_events()
    {
        var clinic = await server.CreateClinicAsync("J21 WhatsApp");
        // This client talks to the server's simulated outside service. Posting to its numbers
        // route registers a business number, and the answer carries the account id, number id and
        // access token used to connect below.
        using var outside = new HttpClient { BaseAddress = new Uri(server.Outside.BaseUrl + "/") };
        var number = (await (await outside.PostAsJsonAsync("_test/whatsapp/numbers", new { verifiedName = "J21 Clinic" }))
            .Content.ReadFromJsonAsync<JsonObject>())!;
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var addOns = sp.GetRequiredService<IAddOnService>();
            var product = (await addOns.GetProductsAsync()).Response!.Single(p => p.Code == AddOnCodes.WhatsApp);
            // The add-on grant and the profile save are asserted valid before the manual
            // connection is attempted, so a failure shows at the step that caused it.
            Assert.True((await addOns.GrantAsync(clinic.TenantId, product.Id, null, "J21")).Valid);
            Assert.True((await sp.GetRequiredService<ValmeRexProfileService>().SaveProfileAsync(new ClinicProfileCreateUpdateDto
            {
                ClinicType = ClinicType.GeneralPractice, CurrencyCode = "EGP", CountryCode = "EG"
            })).Valid);
            var connected = await sp.GetRequiredService<IWhatsAppAccountService>().ConnectManuallyAsync(new WhatsAppManualConnectDto
            {
                BusinessAccountId = (string?)number["businessAccountId"], PhoneNumberId = (string?)number["phoneNumberId"],
                AccessToken = (string?)number["accessToken"]
            }, clinic.UserId);
            Assert.True(connected.Valid, connected.GetErrorMessage());
        });

        // The simulated service receives an inbound text for the connected number. The checks
        // after the worker cycle expect it to have arrived as a stored webhook event.
        var inbound = await outside.PostAsJsonAsync("_test/whatsapp/inbound",
            new { phoneNumberId = (string?)number["phoneNumberId"], from = "201004445566", name = "Samia", text = "Is the clinic open?" });
        Assert.Equal(HttpStatusCode.OK, inbound.StatusCode);

        await Worker<WhatsAppWorker>().RunCycleAsync(CancellationToken.None);

        // Zero unprocessed events for this tenant means the cycle stamped ProcessedAt on every
        // event it took. The next check confirms that the text itself became a stored message.
        Assert.Equal(0, await PendingEventsAsync(clinic.TenantId));
        await server.InTenantAsync(clinic.TenantId, async sp =>
            Assert.Contains(sp.GetRequiredService<ClinicDbContext>().WhatsAppMessages, m => m.Body == "Is the clinic open?"));
    }

    [Fact]
    public async Task Renewal_reminders_mail_the_owner_once_per_reminder_point()
    {
        var clinic = await server.CreateClinicAsync("J21 Renewal");
        // Three days out falls after the week-out reminder point but before the last day, so the
        // first sweep should send exactly one mail.
        var periodEnd = DateTime.UtcNow.AddDays(3);
        await server.InTenantAsync(null, async sp =>
        {
            // A clinic on a monthly plan paid through Paymob (EGP), its period ending in three days.
            var plan = await sp.GetRequiredService<ISubscriptionPlanService>().CreateAsync(new SubscriptionPlanDto
            {
                Code = "j21-" + Guid.NewGuid().ToString("N")[..8], Name = "Clinic Monthly", MonthlyPrice = 900, AnnualPrice = 9000, Currency = "EGP", IsActive = true
            });
            Assert.True(plan.Valid, plan.GetErrorMessage());
            var db = sp.GetRequiredService<ServerDbContext>();
            // The scope has no tenant, so IgnoreQueryFilters is needed to reach the clinic's
            // subscription row. AsTracking makes the edits below get written by SaveChangesAsync.
            var subscription = await db.TenantSubscriptions.IgnoreQueryFilters().AsTracking().SingleAsync(s => s.ClinicTenantId == clinic.TenantId);
            subscription.SubscriptionPlanId = plan.Response!.Id;
            subscription.Status = SubscriptionStatus.Active;
            // Clearing the trial end and setting Active makes the subscription a paid one whose
            // renewal is due at CurrentPeriodEnd.
            subscription.TrialEndsAt = null;
            subscription.CurrentPeriodEnd = periodEnd;
            await db.SaveChangesAsync();
        });

        // The sweep covers every subscription on the shared server, so the count can exceed one.
        // The test only requires that at least this clinic's reminder went out.
        Assert.True(await SweepAsync(DateTime.UtcNow) >= 1);
        // MailsTo leaves out verification mails, so the single match is the reminder itself.
        var mail = Assert.Single(MailsTo(clinic.Email));
        // The message parts are joined to check that the body links to this clinic's subscription
        // page.
        Assert.Contains($"/subscription/{clinic.TenantId}", string.Join("\n", mail.MessageParts.Select(p => p.BodyData)));

        // The week-out point was sent; a later sweep before the last day sends nothing more.
        await SweepAsync(DateTime.UtcNow.AddHours(1));
        Assert.Single(MailsTo(clinic.Email));
        // The last-day point sends the final reminder.
        await SweepAsync(periodEnd.AddHours(-12));
        Assert.Equal(2, MailsTo(clinic.Email).Count());
    }

    [Fact]
    public async Task Backup_worker_writes_each_clinics_scheduled_backup_once_per_day()
    {
        var clinic = await server.CreateClinicAsync("J21 Backup");
        var patientName = "Backup Patient " + Guid.NewGuid().ToString("N")[..6];
        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            // The backup time is moved before the patient is added, and both happen before any
            // worker cycle runs.
            await BackUpFromMidnightAsync(sp);
            Assert.True((await sp.GetRequiredService<IPatientService>().CreatePatientAsync(new PatientCreateUpdateDto
            {
                Name = patientName, BirthDate = new DateTime(1970, 1, 1), Phone01 = "01007778888"
            })).Valid);
        });

        var worker = Worker<BackupWorker>();
        await worker.RunCycleAsync(CancellationToken.None);
        // The second cycle on the same day must not write another file, which is what the
        // Assert.Single below checks.
        await worker.RunCycleAsync(CancellationToken.None);

        await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var backups = sp.GetRequiredService<IBackupService>();
            var backup = Assert.Single(await backups.GetBackupsAsync("Scheduled"));
            Assert.Equal("Completed", backup.Status);
            // The stored backup must pass verification. Decoded as UTF-8, its content must include
            // the patient created before the cycle, showing the file holds this tenant's rows.
            Assert.True(await backups.VerifyBackupAsync(backup.Id));
            var content = Encoding.UTF8.GetString((await backups.DownloadBackupAsync(backup.Id))!);
            Assert.Contains(patientName, content);
        });
    }

    [Fact]
    public async Task A_backup_cycle_writes_each_clinics_rows_to_its_own_file()
    {
        // A first cycle backs up the clinics already due, so the timed cycle below has only the two new ones.
        var worker = Worker<BackupWorker>();
        // Running this once first clears the backlog of clinics that are already due.
        await worker.RunCycleAsync(CancellationToken.None);
        var clinics = new[] { await server.CreateClinicAsync("J21 Backup One"), await server.CreateClinicAsync("J21 Backup Two") };
        foreach (var clinic in clinics)
            await server.InTenantAsync(clinic.TenantId, async sp =>
            {
                await BackUpFromMidnightAsync(sp);
                await JobSteps.CreatePatientAsync(sp, $"Patient of {clinic.TenantId}");
            });

        // Starting at the top of a second backs both clinics up within that second.
        await Task.Delay(1000 - DateTime.Now.Millisecond);
        // Both new clinics are backed up within the same second. The per-clinic checks below then
        // show that each download still holds its own clinic's patient.
        await worker.RunCycleAsync(CancellationToken.None);

        foreach (var clinic in clinics)
            await server.InTenantAsync(clinic.TenantId, async sp =>
            {
                var backups = sp.GetRequiredService<IBackupService>();
                var backup = Assert.Single(await backups.GetBackupsAsync("Scheduled"));
                // Each clinic has exactly one scheduled backup, and its content includes the
                // patient named after that clinic's tenant id.
                Assert.Contains($"Patient of {clinic.TenantId}", Encoding.UTF8.GetString(await backups.DownloadBackupAsync(backup.Id)));
            });
    }

    /// <summary>The default 02:00 backup time would leave a clinic not yet due when the tests run after midnight.</summary>
    private static async Task BackUpFromMidnightAsync(IServiceProvider sp)
    {
        var backups = sp.GetRequiredService<IBackupService>();
        // The whole settings object is read, only BackupTime is changed, and the same object is
        // written back, so every other setting keeps its value.
        var settings = await backups.GetSettingsAsync();
        settings.BackupTime = "00:00";
        await backups.UpdateSettingsAsync(settings);
    }

    /// <summary>
    /// Returns the instance the running server hosts, not a new one. Single throws if no hosted
    /// service, or more than one, has type T.
    /// </summary>
    private T Worker<T>() where T : IHostedService => server.Services.GetServices<IHostedService>().OfType<T>().Single();

    private static async Task<Guid> SellPackageAsync(IServiceProvider sp, Guid patientId, int validityDays)
    {
        // Creates a sellable package definition and then sells it to the patient. The id returned
        // is the patient's package, not the definition.
        var package = await sp.GetRequiredService<IBillingPackageService>().CreatePackageAsync(new BillingPackageCreateUpdateDto
        {
            Name = $"Physio x5 ({validityDays} days)", SessionCount = 5, Price = 500, ValidityDays = validityDays, IsActive = true
        });
        Assert.True(package.Valid, package.GetErrorMessage());
        var sold = await sp.GetRequiredService<IPackageService>().PurchasePackageAsync(new PatientPackageCreateDto
        {
            PatientId = patientId, ServicePackageId = package.Response!.Id
        });
        Assert.True(sold.Valid, sold.GetErrorMessage());
        return sold.Response!.Id;
    }

    /// <summary>
    /// The scope has no tenant, so the query ignores the query filters and filters by tenant id
    /// itself. Events with a null ProcessedAt are the ones still waiting.
    /// </summary>
    private Task<int> PendingEventsAsync(Guid tenantId) => server.InTenantAsync(null, sp =>
        sp.GetRequiredService<ClinicDbContext>().WhatsAppWebhookEvents.IgnoreQueryFilters()
            .CountAsync(e => e.TenantId == tenantId && e.ProcessedAt == null));

    /// <summary>One sweep of the renewal reminder worker, with the services its loop resolves.</summary>
    private Task<int> SweepAsync(DateTime now) => server.InTenantAsync(null, sp =>
        SubscriptionRenewalReminderWorker.SendDueRemindersAsync(sp.GetRequiredService<ServerDbContext>(),
            sp.GetRequiredService<IEmailSender>(), sp.GetRequiredService<IOptions<TenantInvitationOptions>>().Value,
            now, NullLogger.Instance, CancellationToken.None));

    /// <summary>
    /// The test SMTP server collects mail from every test, so matches go by recipient address,
    /// compared case-insensitively. Mails with a "/verify-email/" link are dropped, so that account
    /// verification mail is not counted as a reminder.
    /// </summary>
    private IEnumerable<netDumbster.smtp.SmtpMessage> MailsTo(string email) => server.Smtp.ReceivedEmail
        .Where(m => m.ToAddresses.Any(a => string.Equals(a.Address, email, StringComparison.OrdinalIgnoreCase))
            && !string.Join("\n", m.MessageParts.Select(p => p.BodyData)).Contains("/verify-email/"));
}
