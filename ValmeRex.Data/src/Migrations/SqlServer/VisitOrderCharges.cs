/*
 * Adds a nullable VisitOrderId column to InvoiceItems, guarded by a filtered unique index, and
 * Down reverses both steps in the opposite order.
 */
using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261119200634_VisitOrderCharges")]
    public partial class VisitOrderCharges : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows stay valid without a value.
            migrationBuilder.AddColumn<Guid>(
                name: "VisitOrderId",
                table: "InvoiceItems",
                type: "uniqueidentifier",
                nullable: true);

            // Uniqueness only counts rows with a VisitOrderId whose IsDeleted is 0, so two rows
            // with IsDeleted set may share one order.
            migrationBuilder.CreateIndex(
                name: "IX_InvoiceItems_VisitOrderId",
                table: "InvoiceItems",
                column: "VisitOrderId",
                unique: true,
                filter: "[VisitOrderId] IS NOT NULL AND [IsDeleted] = 0");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first, since SQL Server refuses to drop a column an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_InvoiceItems_VisitOrderId",
                table: "InvoiceItems");

            // Any stored VisitOrderId values are lost.
            migrationBuilder.DropColumn(
                name: "VisitOrderId",
                table: "InvoiceItems");
        }
    }
}
