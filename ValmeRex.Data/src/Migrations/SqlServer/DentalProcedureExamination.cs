/*
 * Adds a nullable uniqueidentifier column, ExaminationId, to DentalProcedures and indexes it; Down
 * undoes this in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class DentalProcedureExamination : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "ExaminationId",
                table: "DentalProcedures",
                type: "uniqueidentifier",
                nullable: true);

            // Not unique, so many procedures may share one ExaminationId.
            migrationBuilder.CreateIndex(
                name: "IX_DentalProcedures_ExaminationId",
                table: "DentalProcedures",
                column: "ExaminationId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because the column it covers cannot be dropped while indexed.
            migrationBuilder.DropIndex(
                name: "IX_DentalProcedures_ExaminationId",
                table: "DentalProcedures");

            // Any stored ExaminationId values are lost.
            migrationBuilder.DropColumn(
                name: "ExaminationId",
                table: "DentalProcedures");
        }
    }
}
