/*
 * Reverts a schema change on SQL Server through the Down step of an Entity Framework Core
 * migration, which the migrator runs when the database is rolled back past this migration. The
 * builder records operations that are turned into SQL and run in the order they are added. That
 * order is foreign keys on Bookings and Invoices first, then whole tables, then indexes and
 * columns on the Bookings, Invoices, InvoiceItems and InsuranceClaims tables, and last a reset of
 * CreatedAt on seeded rows. The directive turns off nullable reference type annotations and
 * warnings for this file.
 */
#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    using System;
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class AddVaccinationModule : Migration
    {
        /// <summary>
        /// Steps fall into groups whose order matters: constraints, tables, indexes, columns, then
        /// seed data. No step checks whether its object exists, so running this against a schema
        /// that lacks any of them makes that database command fail.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Constraints go first because SQL Server refuses to drop a table that a remaining
            // foreign key still references, so any constraint from a kept table into a table
            // dropped below has to be gone beforehand.
            migrationBuilder.DropForeignKey(
                table: "Bookings",
                name: "FK_Bookings_BookingResources_ResourceId");

            // Only the constraint is removed here; the TreatmentSeriesId column and its values
            // stay until its index and then the column are dropped further down.
            migrationBuilder.DropForeignKey(
                table: "Bookings",
                name: "FK_Bookings_TreatmentSeries_TreatmentSeriesId");

            // Invoices loses its two constraints here for the same reason, before the table drops
            // that start below.
            migrationBuilder.DropForeignKey(
                table: "Invoices",
                name: "FK_Invoices_CareEpisodes_CareEpisodeId");

            migrationBuilder.DropForeignKey(
                table: "Invoices",
                name: "FK_Invoices_PatientPackages_PatientPackageId");

            // Tables are dropped one at a time in this order. When reordering, any table that
            // still holds a foreign key to another must stay ahead of the table it points to, or
            // SQL Server rejects the drop. Dropping a table also removes its rows, indexes and its
            // own constraints, so none of those need separate steps.
            migrationBuilder.DropTable(
                name: "CareEpisodes");

            migrationBuilder.DropTable(
                name: "ClinicProfiles");

            migrationBuilder.DropTable(
                name: "CustomFieldValues");

            migrationBuilder.DropTable(
                name: "PatientPackages");

            migrationBuilder.DropTable(
                name: "PatientRelationships");

            migrationBuilder.DropTable(
                name: "RecurringBookingRules");

            migrationBuilder.DropTable(
                name: "VaccinationRecords");

            migrationBuilder.DropTable(
                name: "VaccinationSchedules");

            // Keep this second batch after every table above that might still reference one of
            // these, for the same reason the first batch comes first.
            migrationBuilder.DropTable(
                name: "ExaminationTemplates");

            migrationBuilder.DropTable(
                name: "CustomFieldDefinitions");

            migrationBuilder.DropTable(
                name: "BillingPackages");

            migrationBuilder.DropTable(
                name: "BookingResources");

            migrationBuilder.DropTable(
                name: "TreatmentSeries");

            migrationBuilder.DropTable(
                name: "Vaccines");

            // Indexes are removed before the columns they cover, because SQL Server refuses ALTER
            // TABLE DROP COLUMN while an index still depends on that column.
            migrationBuilder.DropIndex(
                name: "IX_Invoices_CareEpisodeId",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_Invoices_PatientPackageId",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_Bookings_ResourceId",
                table: "Bookings");

            migrationBuilder.DropIndex(
                name: "IX_Bookings_TreatmentSeriesId",
                table: "Bookings");

            // With its constraint and index already gone, the column can be dropped; every value
            // stored in it is discarded and is not brought back by any later step in this method.
            migrationBuilder.DropColumn(
                name: "CareEpisodeId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "PatientPackageId",
                table: "Invoices");

            // The InvoiceItems and InsuranceClaims columns have no index or constraint dropped
            // above, so they are removed directly.
            migrationBuilder.DropColumn(
                name: "ItemCodingSystem",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "ProcedureCode",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "ToothNumber",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "ToothSurface",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "ClaimCodingSystem",
                table: "InsuranceClaims");

            // Of the five Bookings columns dropped, only ResourceId and TreatmentSeriesId had an
            // index and a constraint removed earlier; BookingType, DurationMinutes and SlotType
            // are dropped directly.
            migrationBuilder.DropColumn(
                name: "BookingType",
                table: "Bookings");

            migrationBuilder.DropColumn(
                name: "DurationMinutes",
                table: "Bookings");

            migrationBuilder.DropColumn(
                name: "ResourceId",
                table: "Bookings");

            migrationBuilder.DropColumn(
                name: "SlotType",
                table: "Bookings");

            migrationBuilder.DropColumn(
                name: "TreatmentSeriesId",
                table: "Bookings");

            // Seeded rows get fixed CreatedAt values written back, matched by primary key Id; each
            // UpdateData updates one column of one row and leaves the others alone. The value is a
            // UTC DateTime with a millisecond part plus extra ticks of 100 ns each, so 21 ms plus
            // 8133 ticks is 21.8133 ms past the whole second.
            migrationBuilder.UpdateData(
                table: "AppUsers",
                keyColumn: "Id",
                keyValue: new Guid("00000002-0002-0002-0002-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(8133));

            // The same pattern covers eight BloodTypes rows whose values differ only in ticks; for
            // example, 8454 and 8498 ticks are 44 ticks, or 4.4 microseconds, apart.
            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("00000000-0000-0000-0000-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8496));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("00000000-0000-0000-0000-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8498));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaaaa"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8454));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8459));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("cccccccc-cccc-cccc-cccc-cccccccccccc"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8461));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("dddddddd-dddd-dddd-dddd-dddddddddddd"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8463));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("eeeeeeee-eeee-eeee-eeee-eeeeeeeeeeee"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8465));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(8490));

            // The three EnumerationFactories rows straddle a millisecond: the first is 20 ms plus
            // 9352 ticks (20.9352 ms), and the next two are 21 ms plus 2052 and 2059 ticks.
            migrationBuilder.UpdateData(
                table: "EnumerationFactories",
                keyColumn: "Id",
                keyValue: new Guid("12345678-1234-1234-1234-123456789012"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(9352));

            migrationBuilder.UpdateData(
                table: "EnumerationFactories",
                keyColumn: "Id",
                keyValue: new Guid("12345678-1234-1234-1234-123456789013"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(2052));

            migrationBuilder.UpdateData(
                table: "EnumerationFactories",
                keyColumn: "Id",
                keyValue: new Guid("12345678-1234-1234-1234-123456789014"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(2059));

            // Both Genders rows sit in the 20 ms range, at 7282 and 7768 extra ticks.
            migrationBuilder.UpdateData(
                table: "Genders",
                keyColumn: "Id",
                keyValue: new Guid("11111111-1111-1111-1111-111111111111"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(7282));

            migrationBuilder.UpdateData(
                table: "Genders",
                keyColumn: "Id",
                keyValue: new Guid("22222222-2222-2222-2222-222222222222"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 20, DateTimeKind.Utc).AddTicks(7768));

            // The four Roles rows follow at 21 ms, with ticks rising from 4692 to 5941, the same
            // order as their Id values.
            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(4692));

            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(5921));

            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000003"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(5930));

            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000004"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 21, DateTimeKind.Utc).AddTicks(5941));

            // The single Tenants row carries the earliest value set in this method, 19 ms plus
            // 5210 ticks.
            migrationBuilder.UpdateData(
                table: "Tenants",
                keyColumn: "Id",
                keyValue: new Guid("10000000-0000-0000-0000-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 19, DateTimeKind.Utc).AddTicks(5210));

            // UserRoles and UserTenants carry the latest values, 22 ms plus 2155 ticks and 22 ms
            // plus 4344 ticks.
            migrationBuilder.UpdateData(
                table: "UserRoles",
                keyColumn: "Id",
                keyValue: new Guid("00000003-0003-0003-0003-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 22, DateTimeKind.Utc).AddTicks(2155));

            // This is the last step, so every schema change above has already been issued when the
            // seed timestamps are written.
            migrationBuilder.UpdateData(
                table: "UserTenants",
                keyColumn: "Id",
                keyValue: new Guid("00000004-0004-0004-0004-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 3, 27, 21, 43, 4, 22, DateTimeKind.Utc).AddTicks(4344));
        }
    }
}
