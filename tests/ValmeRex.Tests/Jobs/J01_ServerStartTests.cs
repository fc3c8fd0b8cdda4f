/*
 * Checks that the shared test server starts fully. It checks that the health endpoint answers,
 * that the database holds its seeded reference rows, that the background workers are registered as
 * hosted services, and that the login page loads the Blazor web script. A second test resolves
 * every service the server registers under its own namespaces inside one scope and reports every
 * failure together.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.Implementations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J01_ServerStartTests(ServerFixture server)
{
    [Fact]
    public async Task Start_creates_and_seeds_the_schema_starts_the_workers_and_serves_the_ui()
    {
        using var client = server.CreateClient();
        Assert.Equal("Healthy", await client.GetStringAsync("health"));

        await server.InTenantAsync(null, async sp =>
        {
            var db = sp.GetRequiredService<ServerDbContext>();
            // IgnoreQueryFilters bypasses the model's global query filters, so the seeded rows
            // count whatever those filters would hide in this tenant-less scope.
            Assert.True(await db.Genders.IgnoreQueryFilters().AnyAsync());
            Assert.True(await db.Chronics.IgnoreQueryFilters().AnyAsync());
            Assert.True(await db.PlatformAdmins.AnyAsync());
            Assert.Equal(21, await db.ReportTemplates.IgnoreQueryFilters().CountAsync(t => t.IsSystem));
        });

        var workers = server.Services.GetServices<IHostedService>().Select(s => s.GetType()).ToList();
        Assert.Contains(typeof(ClinicMaintenanceService), workers);
        Assert.Contains(typeof(WhatsAppWorker), workers);
        Assert.Contains(typeof(SubscriptionRenewalReminderWorker), workers);
        Assert.Contains(typeof(BackupWorker), workers);

        var login = await client.GetStringAsync("login");
        Assert.Contains("_framework/blazor.web.js", login);
    }

    [Fact]
    public async Task Every_service_the_server_registers_resolves()
    {
        var failures = new List<string>();
        await using var scope = server.Services.CreateAsyncScope();
        // Open generic service types can't be resolved as they are, and Distinct stops a type with
        // several registrations being resolved more than once.
        foreach (var type in server.Registrations.Select(d => d.ServiceType)
                     .Where(t => !t.ContainsGenericParameters && t.Namespace?.StartsWith("ValmeRex", StringComparison.Ordinal) == true)
                     // Reads the page address when built, so only a live circuit can build it.
                     .Where(t => t != typeof(ValmeRex.Shared.UI.Services.BackNavigation))
                     .Distinct())
        {
            try
            {
                // ToList enumerates the result, so every registered implementation of the type is
                // actually built.
                _ = scope.ServiceProvider.GetServices(type).ToList();
            }
            catch (Exception exception)
            {
                // Failures are collected instead of rethrown, so one run lists every broken
                // service; GetBaseException gives the innermost cause.
                failures.Add($"{type.Name}: {exception.GetBaseException().Message}");
            }
        }
        Assert.Empty(failures);
    }
}
