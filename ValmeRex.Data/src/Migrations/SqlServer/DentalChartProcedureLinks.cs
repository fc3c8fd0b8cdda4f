/*
 * Adds a short code and a duration to MedicalServices, and two optional GUID references plus a
 * lookup index to DentalProcedures, in a SQL Server schema. Up applies these changes and Down
 * removes them, dropping the index first.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class DentalChartProcedureLinks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four new columns are nullable, so existing rows simply take NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<string>(
                name: "Code",
                table: "MedicalServices",
                type: "nvarchar(20)",
                maxLength: 20,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DurationMinutes",
                table: "MedicalServices",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "InvoiceItemId",
                table: "DentalProcedures",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "MedicalServiceId",
                table: "DentalProcedures",
                type: "uniqueidentifier",
                nullable: true);

            // The index covers InvoiceItemId alone, which speeds lookups of procedures by invoice
            // item.
            migrationBuilder.CreateIndex(
                name: "IX_DentalProcedures_InvoiceItemId",
                table: "DentalProcedures",
                column: "InvoiceItemId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index must go before its column, since SQL Server will not drop a column that an
            // index still depends on.
            migrationBuilder.DropIndex(
                name: "IX_DentalProcedures_InvoiceItemId",
                table: "DentalProcedures");

            // After the index is gone, these four columns can drop in any order, since none
            // depends on another.
            migrationBuilder.DropColumn(
                name: "Code",
                table: "MedicalServices");

            migrationBuilder.DropColumn(
                name: "DurationMinutes",
                table: "MedicalServices");

            migrationBuilder.DropColumn(
                name: "InvoiceItemId",
                table: "DentalProcedures");

            migrationBuilder.DropColumn(
                name: "MedicalServiceId",
                table: "DentalProcedures");
        }
    }
}
