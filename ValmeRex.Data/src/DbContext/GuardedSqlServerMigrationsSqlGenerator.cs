/*
 * Wraps the SQL Server migration statements for creating tables, indexes and foreign keys in IF
 * ... BEGIN ... END blocks, so each statement runs only when its object is absent. Each Generate
 * override builds a T-SQL existence test and hands the base output, generated without a
 * terminator, to Guarded, which closes the block as one command. Names are delimited with the
 * schema defaulting to dbo, then quote-escaped for N'...' literals.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Update;

namespace ValmeRex.Data.DbContext;

public sealed class GuardedSqlServerMigrationsSqlGenerator : SqlServerMigrationsSqlGenerator
{
    public GuardedSqlServerMigrationsSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, ICommandBatchPreparer commandBatchPreparer)
        : base(dependencies, commandBatchPreparer)
    {
    }

    protected override void Generate(CreateTableOperation operation, IModel model, MigrationCommandListBuilder builder, bool terminate = true)
    {
        // Commented tables or columns take the unguarded base path, which terminates itself.
        if (operation.Comment is not null || operation.Columns.Any(column => column.Comment is not null))
        {
            base.Generate(operation, model, builder, terminate);
            return;
        }

        // N'U' limits the lookup to user tables; schema null and name Orders test [dbo].[Orders].
        Guarded(builder, $"OBJECT_ID(N'{Qualified(operation.Schema, operation.Name)}', N'U') IS NULL", () => base.Generate(operation, model, builder, terminate: false));
    }

    protected override void Generate(CreateIndexOperation operation, IModel model, MigrationCommandListBuilder builder, bool terminate = true)
    {
        // Index names are unique only per table, so both name and owning table are matched.
        Guarded(builder, $"NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'{Literal(operation.Name)}' AND [object_id] = OBJECT_ID(N'{Qualified(operation.Schema, operation.Table)}'))", () => base.Generate(operation, model, builder, terminate: false));
    }

    protected override void Generate(AddForeignKeyOperation operation, IModel model, MigrationCommandListBuilder builder, bool terminate = true)
    {
        Guarded(builder, $"OBJECT_ID(N'{Qualified(operation.Schema, operation.Name)}', N'F') IS NULL", () => base.Generate(operation, model, builder, terminate: false));
    }

    private void Guarded(MigrationCommandListBuilder builder, string condition, Action statement)
    {
        builder.AppendLine($"IF {condition}").AppendLine("BEGIN");
        using (builder.Indent())
        {
            statement();
            // Terminator added here because the base call was told not to terminate.
            builder.AppendLine(Dependencies.SqlGenerationHelper.StatementTerminator);
        }

        builder.AppendLine("END");
        // Ends the whole block as one command, kept inside the migration transaction.
        EndStatement(builder, suppressTransaction: false);
    }

    private string Qualified(string? schema, string name) => Literal(Dependencies.SqlGenerationHelper.DelimitIdentifier(name, schema ?? "dbo"));

    /// <summary>
    /// O'Neil becomes O''Neil.
    /// </summary>
    private static string Literal(string value) => value.Replace("'", "''", StringComparison.Ordinal);
}
