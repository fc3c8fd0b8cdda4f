/*
 * An Entity Framework Core migration for the SQL Server context that adds nullable columns linking
 * lab results and imaging orders to a VisitMedicalInvestigationId, plus InvestigationId and
 * StudyName on imaging orders. Up adds the columns first and then the indexes over them. Down
 * removes the indexes before the columns.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using ValmeRex.Data.DbContext;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261117172810_VisitOrderDispatch")]
    public partial class VisitOrderDispatch : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All added columns are nullable, so rows already in the table stay valid and need no
            // default value.
            migrationBuilder.AddColumn<Guid>(
                name: "VisitMedicalInvestigationId",
                table: "LabResults",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "InvestigationId",
                table: "ImagingOrders",
                type: "uniqueidentifier",
                nullable: true);

            // The 200-character limit is set both in the SQL type and in maxLength, so the
            // database column and the EF model agree.
            migrationBuilder.AddColumn<string>(
                name: "StudyName",
                table: "ImagingOrders",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VisitMedicalInvestigationId",
                table: "ImagingOrders",
                type: "uniqueidentifier",
                nullable: true);

            // A unique index that allows at most one lab result per investigation ID. The IS NOT
            // NULL filter is needed because a plain SQL Server unique index treats NULLs as equal
            // and would allow only one unlinked row.
            migrationBuilder.CreateIndex(
                name: "IX_LabResults_VisitMedicalInvestigationId",
                table: "LabResults",
                column: "VisitMedicalInvestigationId",
                unique: true,
                filter: "[VisitMedicalInvestigationId] IS NOT NULL");

            // The same filtered one-to-one rule applies to imaging orders. InvestigationId gets no
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_ImagingOrders_VisitMedicalInvestigationId",
                table: "ImagingOrders",
                column: "VisitMedicalInvestigationId",
                unique: true,
                filter: "[VisitMedicalInvestigationId] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Indexes are dropped first because SQL Server refuses to drop a column that an index
            // still depends on.
            migrationBuilder.DropIndex(
                name: "IX_LabResults_VisitMedicalInvestigationId",
                table: "LabResults");

            migrationBuilder.DropIndex(
                name: "IX_ImagingOrders_VisitMedicalInvestigationId",
                table: "ImagingOrders");

            // Dropping the columns deletes any values stored in them, so rolling back loses those
            // links.
            migrationBuilder.DropColumn(
                name: "VisitMedicalInvestigationId",
                table: "LabResults");

            migrationBuilder.DropColumn(
                name: "InvestigationId",
                table: "ImagingOrders");

            migrationBuilder.DropColumn(
                name: "StudyName",
                table: "ImagingOrders");

            migrationBuilder.DropColumn(
                name: "VisitMedicalInvestigationId",
                table: "ImagingOrders");
        }
    }
}
