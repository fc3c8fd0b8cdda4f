/*
 * Entity Framework Core migration that adds a nullable BranchId uniqueidentifier column to
 * CashClosings on upgrade and drops it on rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    public partial class BranchColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows need no value and get NULL.
            migrationBuilder.AddColumn<Guid>(
                name: "BranchId",
                table: "CashClosings",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards any stored BranchId values.
            migrationBuilder.DropColumn(
                name: "BranchId",
                table: "CashClosings");
        }
    }
}
