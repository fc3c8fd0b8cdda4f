using System.Linq.Expressions;
using ValmeRex.Data.Tenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace ValmeRex.Data.DbContext;

// SQL Server schema-only context used to generate provider-specific model snapshots and migrations.
public sealed class SqlServerClinicSchemaDbContext : Microsoft.EntityFrameworkCore.DbContext
{
    public const string MigrationsHistoryTable = "__EFClinicSchemaMigrationsHistory";

    public SqlServerClinicSchemaDbContext(DbContextOptions<SqlServerClinicSchemaDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // The Server and Clinic configurations depend on runtime accessors, but the
        // migration model must not be built from a particular request or administrator.
        var migrationAccessor = new TenantAccessor(TenantConstants.DefaultTenantId, "default");
        // These contexts are read only for their models and are disposed when model building ends.
        // Reading a model opens no connection.
        using var serverContext = new ServerDbContext(
            new DbContextOptionsBuilder<ServerDbContext>()
                .UseSqlServer("Server=(localdb)\\mssqllocaldb;Database=ValmeRex_Model;Trusted_Connection=True;")
                .Options,
            migrationAccessor);
        using var clinicContext = new ClinicDbContext(
            new DbContextOptionsBuilder<ClinicDbContext>()
                .UseSqlServer("Server=(localdb)\\mssqllocaldb;Database=ValmeRex_Model;Trusted_Connection=True;")
                .Options,
            migrationAccessor);

        clinicContext.ConfigureSchema(modelBuilder, includeUserIdentity: false);
        var serverTables = serverContext.Model.GetEntityTypes()
            .Select(entity => entity.GetTableName())
            .OfType<string>()
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var entity in clinicContext.Model.GetEntityTypes().Where(entity => entity.GetTableName() is not null))
        {
            var table = entity.GetTableName()!;
            // Takes table and schema from the clinic context's own model, so the only addition is
            // the exclusion.
            modelBuilder.Entity(entity.ClrType).ToTable(table, entity.GetSchema(), builder =>
            {
                // Server-owned tenant catalog tables are intentionally identical in the
                // server and clinic migration models. Keep both DbContexts mappable while
                // creating the physical shared table only from the server model.
                if (serverTables.Contains(table)) builder.ExcludeFromMigrations();
            });
        }

        // Tenant filtering is a runtime concern; the design model should not capture a request.
        foreach (var entity in modelBuilder.Model.GetEntityTypes()) entity.SetQueryFilter(null);

        // This must run after the exclusions above. Excluded catalog tables are skipped here and
        // are represented only by the server model's edges.
        AvoidMultipleCascadePaths(modelBuilder.Model, serverContext.Model);
    }

    private static void AvoidMultipleCascadePaths(Microsoft.EntityFrameworkCore.Metadata.IMutableModel model, Microsoft.EntityFrameworkCore.Metadata.IModel serverModel)
    {
        // SQL Server rejects cascade cycles as well as multiple cascade paths to the
        // same table. Build the existing catalog FK graph first, then inspect the
        // clinic-owned FKs in a stable order and make each edge safe against both.
        var children = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        var parents = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        static void AddEdge(Dictionary<string, HashSet<string>> parents, Dictionary<string, HashSet<string>> children, string parent, string child)
        {
            Edges(children, parent).Add(child);
            Edges(parents, child).Add(parent);
        }

        // Seed the graph with the cascading relationships of the server model.
        foreach (var key in serverModel.GetEntityTypes().SelectMany(entity => entity.GetDeclaredForeignKeys()))
        {
            // Only Cascade and SetNull act inside the database. Other behaviours add no path that
            // SQL Server checks.
            if (!IsDatabaseAction(key.DeleteBehavior)) continue;
            var tables = Tables(key);
            if (tables is not null) AddEdge(parents, children, tables.Value.parent, tables.Value.child);
        }

        // Stable ordering keeps the result deterministic when one table holds
        // several cascading relationships.
        foreach (var key in model.GetEntityTypes()
            .Where(entity => !entity.IsTableExcludedFromMigrations())
            .SelectMany(entity => entity.GetDeclaredForeignKeys())
            .Where(key => IsDatabaseAction(key.DeleteBehavior))
            .OrderBy(key => key.DeclaringEntityType.GetTableName(), StringComparer.Ordinal)
            .ThenBy(key => key.GetConstraintName(), StringComparer.Ordinal)
            .ToList())
        {
            var tables = Tables(key);
            if (tables is null) continue;
            var parentTable = tables.Value.parent;
            var childTable = tables.Value.child;
            // Both sets include their own start table. Example: A→B, A→C and B→C already cascade,
            // and a new B→C key arrives. Ancestors are {B, A} and targets are {C}. A already
            // reaches C, so the new key becomes NoAction. A self-referencing key overlaps at once.
            var ancestors = Reachable(parents, parentTable);
            var targets = Reachable(children, childTable);

            // Preserving the referential action would close a cycle or create a
            // second cascading path into a target table family. Keep the relationship
            // but make SQL Server respect that the application already owns deletion.
            if (ancestors.Overlaps(targets) || ancestors.Any(source => Reachable(children, source).Overlaps(targets)))
            {
                // The foreign key still exists. Deleting a parent that still has rows here then
                // fails in the database unless those rows are removed first.
                key.DeleteBehavior = DeleteBehavior.NoAction;
                continue;
            }

            // Only cascades that are kept join the graph. Keys earlier in the sort order keep
            // their action, and later conflicting keys lose it.
            AddEdge(parents, children, parentTable, childTable);
        }
    }

    private static bool IsDatabaseAction(DeleteBehavior behavior) =>
        behavior is DeleteBehavior.Cascade or DeleteBehavior.SetNull;

    private static (string parent, string child)? Tables(Microsoft.EntityFrameworkCore.Metadata.IReadOnlyForeignKey key)
    {
        var parent = key.PrincipalEntityType.GetTableName();
        var child = key.DeclaringEntityType.GetTableName();
        // A key with no table on either side is ignored, both when seeding and when adjusting.
        return parent is null || child is null ? null : (parent, child);
    }

    private static HashSet<string> Edges(Dictionary<string, HashSet<string>> graph, string table)
    {
        if (!graph.TryGetValue(table, out var edges)) edges = graph[table] = new(StringComparer.OrdinalIgnoreCase);
        return edges;
    }

    private static HashSet<string> Reachable(Dictionary<string, HashSet<string>> graph, string start)
    {
        // Each result includes its own start table. Because of this, a self-reference or a second
        // key between the same two tables counts as a conflict.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { start };
        var stack = new Stack<string>([start]);
        while (stack.TryPop(out var table))
        {
            if (!graph.TryGetValue(table, out var edges)) continue;
            foreach (var edge in edges)
                if (seen.Add(edge)) stack.Push(edge);
        }
        return seen;
    }
}

// Lets developer tooling use the clinic schema without starting the API.
public sealed class SqlServerClinicSchemaDesignTimeFactory : IDesignTimeDbContextFactory<SqlServerClinicSchemaDbContext>
{
    public SqlServerClinicSchemaDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<SqlServerClinicSchemaDbContext>();
        builder.UseClinicSqlServerSchema("Server=(localdb)\\mssqllocaldb;Database=ValmeRexDb_Design;Trusted_Connection=True;");
        return new SqlServerClinicSchemaDbContext(builder.Options);
    }
}
