/*
 * An Entity Framework Core migration for the SQL Server context. Up loops over the (table, column)
 * pairs in ShadowColumns and runs one dynamic T-SQL batch for each pair. Each batch removes that
 * column together with the foreign keys and indexes that depend on it. Down restores two nullable
 * Guid columns, VaccineId1 on VaccinationSchedules and FeeScheduleId1 on FeeScheduleItems, then
 * clears the value on fifteen seeded schedule rows and rebuilds each column's index and foreign
 * key.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261022063632_PairInverseNavigationForeignKeys")]
    public partial class PairInverseNavigationForeignKeys : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each pair gets its own batch, so one pair's drops never mix with another's. The
            // table and column are pasted into the SQL text unescaped, so each must be a plain
            // identifier with no brackets or quotes. Catalog names are wrapped with QUOTENAME
            // instead. Each SELECT @drop += line appends one statement for every matching catalog
            // row. The order of steps is required, because SQL Server refuses DROP COLUMN while a
            // foreign key or index still uses the column. An index is matched if any of its
            // columns is this one, so an index on (VaccineId1, Date) would be dropped whole. If
            // nothing matches, @drop stays empty.
            foreach (var (table, column) in ShadowColumns)
            {
                // Drops every foreign key and non-primary index on the shadow column, then the
                // column itself if it still exists, so the step can be re-run safely.
                migrationBuilder.Sql($@"DECLARE @drop nvarchar(max) = N'';
SELECT @drop += N'ALTER TABLE [dbo].[{table}] DROP CONSTRAINT ' + QUOTENAME(fk.[name]) + N';'
FROM sys.foreign_keys fk
JOIN sys.foreign_key_columns fkc ON fkc.[constraint_object_id] = fk.[object_id]
WHERE fk.[parent_object_id] = OBJECT_ID(N'[dbo].[{table}]')
    AND COL_NAME(fkc.[parent_object_id], fkc.[parent_column_id]) = N'{column}';
SELECT @drop += N'DROP INDEX ' + QUOTENAME(i.[name]) + N' ON [dbo].[{table}];'
FROM sys.indexes i
WHERE i.[object_id] = OBJECT_ID(N'[dbo].[{table}]') AND i.[is_primary_key] = 0
    AND EXISTS (SELECT 1 FROM sys.index_columns ic
        WHERE ic.[object_id] = i.[object_id] AND ic.[index_id] = i.[index_id]
            AND COL_NAME(ic.[object_id], ic.[column_id]) = N'{column}');
IF COL_LENGTH(N'[dbo].[{table}]', N'{column}') IS NOT NULL
    SET @drop += N'ALTER TABLE [dbo].[{table}] DROP COLUMN [{column}];';
EXEC sys.sp_executesql @drop;");
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is added as nullable, so rows that already exist get NULL and the step
            // needs no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "VaccineId1",
                table: "VaccinationSchedules",
                type: "uniqueidentifier",
                nullable: true);

            // The column is nullable for the same reason, so existing fee schedule items take it
            // without a default.
            migrationBuilder.AddColumn<Guid>(
                name: "FeeScheduleId1",
                table: "FeeScheduleItems",
                type: "uniqueidentifier",
                nullable: true);

            // These fifteen calls mirror the seed data the model holds for VaccinationSchedules,
            // listed by key, with VaccineId1 set to null. The new column already holds NULL, so
            // the calls change no values and only keep the data operations in step with the
            // model's seed rows.
            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000001"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000002"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000003"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000004"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000005"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000006"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000007"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000008"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000009"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000010"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000011"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000012"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000013"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000014"),
                column: "VaccineId1",
                value: null);

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000015"),
                column: "VaccineId1",
                value: null);

            // The indexes are built before the foreign keys, matching the usual Entity Framework
            // order of an index on each foreign key column.
            migrationBuilder.CreateIndex(
                name: "IX_VaccinationSchedules_VaccineId1",
                table: "VaccinationSchedules",
                column: "VaccineId1");

            migrationBuilder.CreateIndex(
                name: "IX_FeeScheduleItems_FeeScheduleId1",
                table: "FeeScheduleItems",
                column: "FeeScheduleId1");

            // No delete behaviour is given, and the column is nullable. So rows with NULL in
            // FeeScheduleId1 pass the constraint, and a non-null value must match an existing
            // FeeSchedules.Id.
            migrationBuilder.AddForeignKey(
                name: "FK_FeeScheduleItems_FeeSchedules_FeeScheduleId1",
                table: "FeeScheduleItems",
                column: "FeeScheduleId1",
                principalTable: "FeeSchedules",
                principalColumn: "Id");

            // Like the fee schedule key, this constraint only checks non-null VaccineId1 values
            // against Vaccines.Id. The fifteen rows cleared above therefore satisfy it at once.
            migrationBuilder.AddForeignKey(
                name: "FK_VaccinationSchedules_Vaccines_VaccineId1",
                table: "VaccinationSchedules",
                column: "VaccineId1",
                principalTable: "Vaccines",
                principalColumn: "Id");
        }
    }
}
