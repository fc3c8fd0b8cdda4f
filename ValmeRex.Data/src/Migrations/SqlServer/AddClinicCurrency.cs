/*
 * Adds a nullable currency code column of at most three characters to the clinic profile table on
 * upgrade, and removes it again on downgrade.
 */
using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServer;

/// <inheritdoc />
public partial class AddClinicCurrency : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing clinic rows need no value when the column is created.
        migrationBuilder.AddColumn<string>(
            name: "CurrencyCode",
            table: "ClinicProfiles",
            type: "nvarchar(3)",
            maxLength: 3,
            nullable: true);

        // Writes null into the new column for the one row whose Id matches this key.
        migrationBuilder.UpdateData(
            table: "ClinicProfiles",
            keyColumn: "Id",
            keyValue: new Guid("00000005-0005-0005-0005-000000000001"),
            column: "CurrencyCode",
            value: null);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards any currency codes stored since the upgrade.
        migrationBuilder.DropColumn(
            name: "CurrencyCode",
            table: "ClinicProfiles");
    }
}
