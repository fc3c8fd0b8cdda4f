using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Design;

namespace ValmeRex.Data.PostgreSqlMigrations;

/// <summary>
/// Lets dotnet-ef find the schema context from this assembly, where its migrations live
/// (ClinicDbContextOptionsExtensions.PostgreSqlMigrationsAssembly).
/// </summary>
public sealed class DesignTimeFactory : IDesignTimeDbContextFactory<PostgreSqlSchemaDbContext>
{
    public PostgreSqlSchemaDbContext CreateDbContext(string[] args) => new PostgreSqlSchemaDesignTimeFactory().CreateDbContext(args);
}
