/*
 * Adds two optional Guid columns, one on Invoices and one on ClinicProfiles, and a filtered unique
 * index on the Invoices column. Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261116125538_VisitConsultationCharge")]
    public partial class VisitConsultationCharge : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<Guid>(
                name: "VisitChargeExaminationId",
                table: "Invoices",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ConsultationServiceId",
                table: "ClinicProfiles",
                type: "uniqueidentifier",
                nullable: true);

            // Adding the column already leaves every existing row null. This statement also writes
            // null into the one seeded profile row, found by its key.
            migrationBuilder.UpdateData(
                table: "ClinicProfiles",
                keyColumn: "Id",
                keyValue: new Guid("00000005-0005-0005-0005-000000000001"),
                column: "ConsultationServiceId",
                value: null);

            // Allows at most one invoice per examination id, counting only rows with a non-null
            // id, IsDeleted = 0 and Status other than 5. Two invoices sharing an id are accepted
            // if one of them is soft-deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_VisitChargeExaminationId",
                table: "Invoices",
                column: "VisitChargeExaminationId",
                filter: "[VisitChargeExaminationId] IS NOT NULL AND [IsDeleted] = 0 AND [Status] <> 5",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because SQL Server cannot drop a column that an index
            // still uses.
            migrationBuilder.DropIndex(
                name: "IX_Invoices_VisitChargeExaminationId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "VisitChargeExaminationId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "ConsultationServiceId",
                table: "ClinicProfiles");
        }
    }
}
