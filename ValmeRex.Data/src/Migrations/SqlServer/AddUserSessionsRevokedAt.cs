/*
 * Adds a nullable SessionsRevokedAt datetime2 column to AppUsers on upgrade, sets it to null for
 * one seeded row, and drops the column on downgrade.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddUserSessionsRevokedAt : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column can be added to existing rows without a default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "SessionsRevokedAt",
                table: "AppUsers",
                type: "datetime2",
                nullable: true);

            // Writes null explicitly for the seeded row identified by this fixed Guid key.
            migrationBuilder.UpdateData(
                table: "AppUsers",
                keyColumn: "Id",
                keyValue: new Guid("00000002-0002-0002-0002-000000000001"),
                column: "SessionsRevokedAt",
                value: null);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "SessionsRevokedAt",
                table: "AppUsers");
        }
    }
}
