/*
 * EF Core migration that gives employees an optional commission percentage and a required
 * clinician flag, and lets each booking optionally point to an employee as its doctor through an
 * indexed foreign key. Down undoes every step of Up in reverse dependency order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class BookingDoctorAndClinicians : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // decimal(5,2) holds values up to 999.99 with two decimal places; being nullable,
            // existing employees get NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "CommissionPercent",
                table: "Employees",
                type: "decimal(5,2)",
                precision: 5,
                scale: 2,
                nullable: true);

            // The default of false lets existing rows meet the NOT NULL rule when the column is
            // added.
            migrationBuilder.AddColumn<bool>(
                name: "IsClinician",
                table: "Employees",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<Guid>(
                name: "DoctorEmployeeId",
                table: "Bookings",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Bookings_DoctorEmployeeId",
                table: "Bookings",
                column: "DoctorEmployeeId");

            // SetNull clears DoctorEmployeeId on bookings when their employee is deleted, keeping
            // the bookings; this needs the column to be nullable.
            migrationBuilder.AddForeignKey(
                name: "FK_Bookings_Employees_DoctorEmployeeId",
                table: "Bookings",
                column: "DoctorEmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and index go first, since SQL Server will not drop a column they
            // still depend on.
            migrationBuilder.DropForeignKey(
                name: "FK_Bookings_Employees_DoctorEmployeeId",
                table: "Bookings");

            migrationBuilder.DropIndex(
                name: "IX_Bookings_DoctorEmployeeId",
                table: "Bookings");

            migrationBuilder.DropColumn(
                name: "CommissionPercent",
                table: "Employees");

            migrationBuilder.DropColumn(
                name: "IsClinician",
                table: "Employees");

            // Any doctor assignments stored on bookings are lost here.
            migrationBuilder.DropColumn(
                name: "DoctorEmployeeId",
                table: "Bookings");
        }
    }
}
