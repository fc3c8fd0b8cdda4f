using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System;
using System.Reflection;

namespace ValmeRex.Data.DbContext
{
    /// <summary>
    /// Design-time factory for ServerDbContext.
    /// Used by: dotnet ef migrations add/remove, dotnet ef database update
    /// Does NOT run during normal API startup.
    /// </summary>
    public class ServerDbContextDesignTimeFactory : IDesignTimeDbContextFactory<ServerDbContext>
    {
        public ServerDbContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<ServerDbContext>();
            // This LocalDB database is used only by the design-time tooling.
            optionsBuilder.UseClinicSqlServer(
                "Server=(localdb)\\mssqllocaldb;Database=ValmeRexDb_Design;Trusted_Connection=True;");

            return new ServerDbContext(optionsBuilder.Options, new DesignTimeTenantAccessor());
        }
    }

    /// <summary>
    /// Design-time factory for ClientDbContext.
    /// ClientDbContext is configured via UseClinicSqlite().
    /// </summary>
    public class ClientDbContextDesignTimeFactory : IDesignTimeDbContextFactory<ClientDbContext>
    {
        public ClientDbContext CreateDbContext(string[] args)
        {
            // Runs before the options and context are built, so any SQLite initialisation happens
            // before the context can open a connection.
            ConfigureClientMigrationProviderIfRequested();

            var optionsBuilder = new DbContextOptionsBuilder<ClientDbContext>();
            optionsBuilder.UseClinicSqlite(
                "Data Source=design_time.db3");

            return new ClientDbContext(optionsBuilder.Options, new DesignTimeTenantAccessor())
            {
                // Preserve named EF migration history while allowing the test-owned
                // fingerprint gate to opt into a compiled-model-safe runtime context.
                OmitTenantFiltersForCompiledModel = string.Equals(
                    Environment.GetEnvironmentVariable("VALMEREX_EF_COMPILED_MODEL"),
                    "1",
                    StringComparison.Ordinal)
            };
        }

        // This hook is inert unless the test-owned harness explicitly sets
        // an environment variable.
        private static void ConfigureClientMigrationProviderIfRequested()
        {
            // Only the exact value "1" enables the hook; "true", "1 " or an unset variable leave
            // it inert.
            if (!string.Equals(
                Environment.GetEnvironmentVariable("VALMEREX_EF_DESIGN_USE_TEST_SQLITE_PROVIDER"),
                "1",
                StringComparison.Ordinal))
                return;

            // Resolved by name so this project never references the test-only package; with
            // throwOnError false, a missing assembly yields null and falls through to the
            // exception below.
            var batteriesType = Type.GetType("SQLitePCL.Batteries_V2, SQLitePCLRaw.batteries_v2", throwOnError: false);
            var initMethod = batteriesType?.GetMethod(
                "Init",
                BindingFlags.Public | BindingFlags.Static,
                null,
                Type.EmptyTypes,
                null);
            if (initMethod is null)
                throw new InvalidOperationException(
                    "VALMEREX_EF_DESIGN_USE_TEST_SQLITE_PROVIDER=1 requires the " +
                    "test-only SQLitePCLRaw.bundle_e_sqlite3 dependency from " +
                    "ValmeRex.Sync.Client.Tests. It must never be added to a production client project.");

            initMethod.Invoke(null, null);
        }
    }

    internal class DesignTimeTenantAccessor : ITenantAccessor
    {
        /// <summary>
        /// A fixed tenant gives tenant-dependent model configuration a value, since no request
        /// scope exists at design time.
        /// </summary>
        public Guid? CurrentTenantId => TenantConstants.DefaultTenantId;
        public string CurrentTenantKey => "default";
    }
}
