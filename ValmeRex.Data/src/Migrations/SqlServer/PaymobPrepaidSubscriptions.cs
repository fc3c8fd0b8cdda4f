/*
 * Schema change for SQL Server through EF Core migrations: Up adds one nullable timestamp column
 * to TenantSubscriptions and four columns to SubscriptionInvoices, and Down drops the same five
 * columns so the schema goes back to its prior shape.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ValmeRex.Data.DbContext;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class PaymobPrepaidSubscriptions : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing subscription rows get NULL.
            migrationBuilder.AddColumn<DateTime>(
                name: "RenewalReminderSentAt",
                table: "TenantSubscriptions",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "BillingInterval",
                table: "SubscriptionInvoices",
                type: "int",
                nullable: true);

            // The column is NOT NULL, so the default of 0 is what lets it be added to a table that
            // already has rows; every existing invoice gets Provider 0.
            migrationBuilder.AddColumn<int>(
                name: "Provider",
                table: "SubscriptionInvoices",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // SQL Server rejects writes longer than 100 characters to this column.
            migrationBuilder.AddColumn<string>(
                name: "ProviderTransactionId",
                table: "SubscriptionInvoices",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            // This adds only a plain column, with no foreign key or index.
            migrationBuilder.AddColumn<Guid>(
                name: "SubscriptionPlanId",
                table: "SubscriptionInvoices",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards whatever data it holds, so a downgrade loses these values
            // for good.
            migrationBuilder.DropColumn(
                name: "RenewalReminderSentAt",
                table: "TenantSubscriptions");

            migrationBuilder.DropColumn(
                name: "BillingInterval",
                table: "SubscriptionInvoices");

            migrationBuilder.DropColumn(
                name: "Provider",
                table: "SubscriptionInvoices");

            migrationBuilder.DropColumn(
                name: "ProviderTransactionId",
                table: "SubscriptionInvoices");

            migrationBuilder.DropColumn(
                name: "SubscriptionPlanId",
                table: "SubscriptionInvoices");
        }
    }
}
