/*
 * Builds one PostgreSQL schema model out of the server and clinic contexts for EF Core design-time
 * tools. OnModelCreating lets each context configure this builder, then merges their built models
 * by CLR type. The merge requires one table name, removes query filters, and widens property
 * nullability and string lengths to fit both models. The PostgreSQL adjustments run after the
 * merge, and the design-time factory supplies the connection.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;

namespace ValmeRex.Data.DbContext;

public sealed class PostgreSqlSchemaDbContext(DbContextOptions<PostgreSqlSchemaDbContext> options) : Microsoft.EntityFrameworkCore.DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // The two contexts are created with the default tenant so their models can be read below.
        // Both are disposed when this method returns.
        var accessor = new TenantAccessor(TenantConstants.DefaultTenantId, "default");
        var serverOptions = new DbContextOptionsBuilder<ServerDbContext>();
        var clinicOptions = new DbContextOptionsBuilder<ClinicDbContext>();
        serverOptions.UseClinicPostgreSql("Host=localhost;Database=valmerex_model;Username=valmerex");
        clinicOptions.UseClinicPostgreSql("Host=localhost;Database=valmerex_model;Username=valmerex");

        using var server = new ServerDbContext(serverOptions.Options, accessor);
        using var clinic = new ClinicDbContext(clinicOptions.Options, accessor);

        clinic.ConfigureSchema(modelBuilder, false);
        server.ConfigureSchema(modelBuilder, true);

        foreach (var group in server.Model.GetEntityTypes().Concat(clinic.Model.GetEntityTypes()).GroupBy(entity => entity.ClrType))
        {
            var sourceEntity = group.First();
            var tableNames = group.Select(entity => entity.GetTableName()!).Distinct().ToArray();
            // An entity type mapped to different tables in the two contexts cannot be merged, so
            // model building stops here.
            if (tableNames.Length != 1)
            {
                throw new InvalidOperationException($"Conflicting server table mappings for {group.Key.Name}.");
            }

            var builder = modelBuilder.Entity(group.Key);
            builder.ToTable(sourceEntity.GetTableName()!, sourceEntity.GetSchema());
            builder.Metadata.SetQueryFilter(null);

            foreach (var properties in group.SelectMany(item => item.GetProperties()).GroupBy(property => property.Name))
            {
                var property = builder.Metadata.FindProperty(properties.Key);
                if (property is null)
                {
                    continue;
                }
                if (properties.Any(item => item.IsNullable))
                {
                    property.IsNullable = true;
                }
                if (property.ClrType == typeof(string))
                {
                    // Keeps the widest limit, or no limit if any source has none: lengths 100 and
                    // 200 give 200, while 100 and null give no limit.
                    var lengths = properties.Select(property => property.GetMaxLength()).ToArray();
                    property.SetMaxLength(lengths.Any(length => length is null) ? null : lengths.Max());
                }
            }
        }

        // Clears filters on every entity type in this builder, including ones neither loop above
        // touched.
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            entityType.SetQueryFilter(null);
        }

        // Its table renaming runs after the ToTable calls above, so a type with a DbSet property
        // ends up named after that property.
        PostgreSqlModelConfiguration.Apply(modelBuilder);
        // These are nullable shadow Guid properties, separate from MedicationId1 and MedicationId2.
        modelBuilder.Entity<DrugInteraction>().Property<Guid?>("Medication1Id");
        modelBuilder.Entity<DrugInteraction>().Property<Guid?>("Medication2Id");
        // MedicationId1 and MedicationId2 are plain columns, not enforced foreign keys:
        // DrugInteractionService stores Guid.Empty for a drug name not on the medication list.
        modelBuilder.Entity<DrugInteraction>().Ignore(item => item.Medication1).Ignore(item => item.Medication2);
    }
}

public sealed class PostgreSqlSchemaDesignTimeFactory : IDesignTimeDbContextFactory<PostgreSqlSchemaDbContext>
{
    public PostgreSqlSchemaDbContext CreateDbContext(string[] args)
    {
        // The connection string comes from VALMEREX_POSTGRES_CONNECTION and falls back to a local
        // database when the variable is unset.
        var connectionString = Environment.GetEnvironmentVariable("VALMEREX_POSTGRES_CONNECTION") ??
                               "Host=localhost;Database=valmerex;Username=valmerex";
        var optionsBuilder = new DbContextOptionsBuilder<PostgreSqlSchemaDbContext>();
        optionsBuilder.UseClinicPostgreSql(connectionString);

        return new PostgreSqlSchemaDbContext(optionsBuilder.Options);
    }
}
