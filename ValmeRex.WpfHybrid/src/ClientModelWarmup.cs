/*
 * Builds the EF Core model and translates one sample query on a background task, so these costs
 * are paid before the first real use. The task is started and never awaited. It uses an in-memory
 * connection string, and a failure is only written to the diagnostics log.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;

namespace ValmeRex.WpfHybrid;

internal static class ClientModelWarmup
{
    public static void Start()
    {
        _ = Task.Run(() =>
        {
            try
            {
                var optionsBuilder = new DbContextOptionsBuilder<ClientDbContext>();
                optionsBuilder.UseClinicSqlite("Data Source=:memory:");
                using var context = new ClientDbContext(optionsBuilder.Options, new TenantAccessor(TenantConstants.DefaultTenantId, "default"));
                // Reading Model forces the model to be built now.
                _ = context.Model;
                StartupDiagnostics.WriteStage("EF model warmed.");
                // ToQueryString translates the query to SQL without running it, so no tables are
                // needed.
                _ = context.Patients
                    .Where(patient => patient.Name != string.Empty)
                    .OrderByDescending(patient => patient.CreatedAt)
                    .Take(1)
                    .ToQueryString();
                StartupDiagnostics.WriteStage("EF query pipeline warmed.");
            }
            catch (Exception ex) { StartupDiagnostics.Write(ex); }
        });
    }
}
