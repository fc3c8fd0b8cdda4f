/*
 * Extends the VaccinationRecords table with three nullable columns: an administering-employee
 * reference, a next dose date and a route limited to 50 characters. It also links the reference
 * column to Employees.Id through an index and a foreign key. Down undoes these steps in reverse
 * order.
 */
using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class MergeVaccinationRecords : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows receive NULL and no default value is needed; the SetNull
            // rule below also depends on this.
            migrationBuilder.AddColumn<Guid>(
                name: "AdministeredByEmployeeId",
                table: "VaccinationRecords",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "NextDoseDate",
                table: "VaccinationRecords",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Route",
                table: "VaccinationRecords",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Lets SQL Server find the referencing rows quickly when an employee is deleted and
            // the SetNull action must update them.
            migrationBuilder.CreateIndex(
                name: "IX_VaccinationRecords_AdministeredByEmployeeId",
                table: "VaccinationRecords",
                column: "AdministeredByEmployeeId");

            // Deleting an employee keeps their vaccination records but clears
            // AdministeredByEmployeeId to NULL.
            migrationBuilder.AddForeignKey(
                name: "FK_VaccinationRecords_Employees_AdministeredByEmployeeId",
                table: "VaccinationRecords",
                column: "AdministeredByEmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and index are removed before the column, because SQL Server refuses
            // to drop a column that they still reference.
            migrationBuilder.DropForeignKey(
                name: "FK_VaccinationRecords_Employees_AdministeredByEmployeeId",
                table: "VaccinationRecords");

            migrationBuilder.DropIndex(
                name: "IX_VaccinationRecords_AdministeredByEmployeeId",
                table: "VaccinationRecords");

            // Dropping these columns discards their stored values, so a rollback loses that data.
            migrationBuilder.DropColumn(
                name: "AdministeredByEmployeeId",
                table: "VaccinationRecords");

            migrationBuilder.DropColumn(
                name: "NextDoseDate",
                table: "VaccinationRecords");

            migrationBuilder.DropColumn(
                name: "Route",
                table: "VaccinationRecords");
        }
    }
}
