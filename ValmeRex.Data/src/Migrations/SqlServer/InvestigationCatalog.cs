/*
 * An Entity Framework Core migration for SQL Server. Up adds seven catalog columns to
 * MedicalInvestigations, then runs two raw SQL updates: it backfills Kind from Category, and it
 * may clear a sync flag in DeviceSyncStates. The column additions must come first, because the
 * Kind backfill writes to a column created in the same migration. Down drops the seven columns
 * again.
 */
#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable CS8981 // Type name only contains lower-cased ascii characters. Such names may become reserved for the language.

using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261117130549_InvestigationCatalog")]
    public partial class InvestigationCatalog : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "BodyPart",
                table: "MedicalInvestigations",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            // The column is NOT NULL, so it needs a default for tables that already hold rows;
            // each existing investigation ends up with IsActive = true.
            migrationBuilder.AddColumn<bool>(
                name: "IsActive",
                table: "MedicalInvestigations",
                type: "bit",
                nullable: false,
                defaultValue: true);

            // Every existing row starts at Kind 0, and the raw update below raises only the
            // matching rows to 1.
            migrationBuilder.AddColumn<int>(
                name: "Kind",
                table: "MedicalInvestigations",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Only a nullable column is added here; no foreign key or index goes with it.
            migrationBuilder.AddColumn<Guid>(
                name: "MedicalServiceId",
                table: "MedicalInvestigations",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Modality",
                table: "MedicalInvestigations",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SampleType",
                table: "MedicalInvestigations",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Unit",
                table: "MedicalInvestigations",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Category is trimmed on both sides and lowercased before the comparison, so ' X-Ray '
            // matches 'x-ray'. A NULL Category matches nothing and keeps Kind 0.
            migrationBuilder.Sql(@"UPDATE [MedicalInvestigations] SET [Kind] = 1
WHERE LOWER(LTRIM(RTRIM([Category]))) IN (N'radiology', N'imaging', N'x-ray', N'xray', N'ultrasound', N'scan', N'scans');");

            // If either investigation table has at least one row, SyncV2SnapshotCompleted is set
            // to 0 on every DeviceSyncStates row. When both tables are empty, nothing changes.
            migrationBuilder.Sql(@"IF EXISTS (SELECT 1 FROM [MedicalInvestigations]) OR EXISTS (SELECT 1 FROM [VisitMedicalInvestigations])
    UPDATE [DeviceSyncStates] SET [SyncV2SnapshotCompleted] = 0;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses only the schema changes. The Kind values are lost with the column, and
            // the cleared sync flag is not restored.
            migrationBuilder.DropColumn(
                name: "BodyPart",
                table: "MedicalInvestigations");

            migrationBuilder.DropColumn(
                name: "IsActive",
                table: "MedicalInvestigations");

            migrationBuilder.DropColumn(
                name: "Kind",
                table: "MedicalInvestigations");

            migrationBuilder.DropColumn(
                name: "MedicalServiceId",
                table: "MedicalInvestigations");

            migrationBuilder.DropColumn(
                name: "Modality",
                table: "MedicalInvestigations");

            migrationBuilder.DropColumn(
                name: "SampleType",
                table: "MedicalInvestigations");

            migrationBuilder.DropColumn(
                name: "Unit",
                table: "MedicalInvestigations");
        }
    }
}
