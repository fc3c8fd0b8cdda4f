/*
 * Adds a nullable uniqueidentifier column, ProviderEmployeeId, to the InvoiceItems table when
 * applied, and drops it again when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class InvoiceLineProvider : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing invoice item rows stay valid without a value being supplied for
            // them.
            migrationBuilder.AddColumn<Guid>(
                name: "ProviderEmployeeId",
                table: "InvoiceItems",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every value stored in it, so rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "ProviderEmployeeId",
                table: "InvoiceItems");
        }
    }
}
