/*
 * Reverses the growth chart change on SQL Server by first dropping the GrowthMeasurements table
 * and then writing fixed CreatedAt timestamps back onto seeded rows in twelve other tables. Each
 * of the 52 UpdateData calls becomes one UPDATE that sets the CreatedAt column on the single row
 * whose Id equals the given Guid, and it leaves every other column alone. The updates share no
 * state and none of them touch GrowthMeasurements, so their order among themselves does not
 * matter. Running Down permanently discards every stored growth measurement, because nothing
 * copies those rows elsewhere before the drop.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddGrowthChartModule : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes all of its rows together with the indexes and constraints
            // that belong to it. This step is independent of the timestamp updates that follow,
            // which only touch other tables.
            migrationBuilder.DropTable(
                name: "GrowthMeasurements");

            // The stored value is the millisecond-precision DateTime plus a tick count, where one
            // tick is 100 ns. For example, 160 ms plus AddTicks(9412) gives 160.9412 ms. Every
            // tick count in this method is below 10000, so it only fills the part below one
            // millisecond and never carries into the millisecond field.
            migrationBuilder.UpdateData(
                table: "AppUsers",
                keyColumn: "Id",
                keyValue: new Guid("00000002-0002-0002-0002-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(9412));

            // BloodTypes has eight rows, and all of them use the same 159 ms base and differ only
            // in ticks. For example, 6011 and 6013 on the next row are 2 ticks apart, which is 200
            // ns. Because the match is on the full Id, a table with no row for a given key has
            // nothing changed for that key.
            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("00000000-0000-0000-0000-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(6011));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("00000000-0000-0000-0000-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(6013));

            // The key string is parsed by new Guid at run time, so a malformed string would throw
            // FormatException before any SQL is produced for this call. The tick value 5991 here
            // is the smallest of the eight BloodTypes values.
            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaaaa"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(5991));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(5997));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("cccccccc-cccc-cccc-cccc-cccccccccccc"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(5999));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("dddddddd-dddd-dddd-dddd-dddddddddddd"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(6001));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("eeeeeeee-eeee-eeee-eeee-eeeeeeeeeeee"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(6002));

            migrationBuilder.UpdateData(
                table: "BloodTypes",
                keyColumn: "Id",
                keyValue: new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(6009));

            // ClinicProfiles gets one row. At 161 ms plus 5314 ticks the value is 161.5314 ms,
            // which falls between the Roles values and the ExaminationTemplates values written
            // further down.
            migrationBuilder.UpdateData(
                table: "ClinicProfiles",
                keyColumn: "Id",
                keyValue: new Guid("00000005-0005-0005-0005-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 161, DateTimeKind.Utc).AddTicks(5314));

            // EnumerationFactories has three rows. The first is 6707 ticks and the next two are
            // 9332 and 9338, so the gap after the first row is 2625 ticks, which is 262.5 µs.
            migrationBuilder.UpdateData(
                table: "EnumerationFactories",
                keyColumn: "Id",
                keyValue: new Guid("12345678-1234-1234-1234-123456789012"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(6707));

            migrationBuilder.UpdateData(
                table: "EnumerationFactories",
                keyColumn: "Id",
                keyValue: new Guid("12345678-1234-1234-1234-123456789013"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(9332));

            migrationBuilder.UpdateData(
                table: "EnumerationFactories",
                keyColumn: "Id",
                keyValue: new Guid("12345678-1234-1234-1234-123456789014"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(9338));

            // ExaminationTemplates has ten rows, all on the 162 ms base, which is the latest base
            // in the method. The first is 162 ms plus 4531 ticks, and the rest fall between 6759
            // and 6791 ticks.
            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(4531));

            // The jump from 4531 to 6759 ticks is 2228 ticks, or 222.8 µs. Each row after this one
            // is only a few ticks later than the one before.
            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6759));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000003"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6765));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000004"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6769));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000005"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6771));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000006"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6774));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000007"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6783));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000008"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6786));

            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000009"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6788));

            // This is the last ExaminationTemplates row. It still sets only CreatedAt, keyed by Id
            // like every other call here.
            migrationBuilder.UpdateData(
                table: "ExaminationTemplates",
                keyColumn: "Id",
                keyValue: new Guid("10000001-0001-0001-0001-000000000010"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 162, DateTimeKind.Utc).AddTicks(6791));

            // Genders has two rows on the 159 ms base. 4902 and 5371 ticks are 469 ticks apart, or
            // 46.9 µs.
            migrationBuilder.UpdateData(
                table: "Genders",
                keyColumn: "Id",
                keyValue: new Guid("11111111-1111-1111-1111-111111111111"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(4902));

            migrationBuilder.UpdateData(
                table: "Genders",
                keyColumn: "Id",
                keyValue: new Guid("22222222-2222-2222-2222-222222222222"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 159, DateTimeKind.Utc).AddTicks(5371));

            // Roles has four rows on the 160 ms base, with 7374, 8236, 8241 and 8245 ticks. The
            // first gap is 862 ticks (86.2 µs), and after that the values are 5 and 4 ticks apart.
            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(7374));

            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(8236));

            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000003"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(8241));

            migrationBuilder.UpdateData(
                table: "Roles",
                keyColumn: "Id",
                keyValue: new Guid("00000001-0001-0001-0001-000000000004"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(8245));

            // Tenants gets one row. At 158 ms plus 4427 ticks it is the earliest value written
            // anywhere in Down.
            migrationBuilder.UpdateData(
                table: "Tenants",
                keyColumn: "Id",
                keyValue: new Guid("10000000-0000-0000-0000-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 158, DateTimeKind.Utc).AddTicks(4427));

            // UserRoles gets one row at 161 ms plus 2086 ticks, which is 161.2086 ms.
            migrationBuilder.UpdateData(
                table: "UserRoles",
                keyColumn: "Id",
                keyValue: new Guid("00000003-0003-0003-0003-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 161, DateTimeKind.Utc).AddTicks(2086));

            // UserTenants gets one row at 161 ms plus 3701 ticks. That lies between the UserRoles
            // value above and the ClinicProfiles value.
            migrationBuilder.UpdateData(
                table: "UserTenants",
                keyColumn: "Id",
                keyValue: new Guid("00000004-0004-0004-0004-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 161, DateTimeKind.Utc).AddTicks(3701));

            // VaccinationSchedules has fifteen rows, all on the 160 ms base. The first is 4257
            // ticks and the rest run from 5932 to 5996 ticks, so they span 64 ticks, or 6.4 µs.
            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(4257));

            // The step from 4257 to 5932 ticks is 1675 ticks, or 167.5 µs. Each later schedule row
            // is at most 24 ticks after the previous one.
            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5932));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000003"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5938));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000004"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5940));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000005"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5943));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000006"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5950));

            // At 5974 ticks, this row is 24 ticks after the row before it (5950), which is the
            // largest step within the later schedule rows.
            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000007"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5974));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000008"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5976));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000009"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5979));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000010"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5981));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000011"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5984));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000012"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5986));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000013"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5988));

            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000014"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5994));

            // This is the fifteenth and last VaccinationSchedules row, at 5996 ticks, which is
            // 160.5996 ms.
            migrationBuilder.UpdateData(
                table: "VaccinationSchedules",
                keyColumn: "Id",
                keyValue: new Guid("71000000-0000-0000-0000-000000000015"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(5996));

            // Vaccines has five rows on the 160 ms base. AddTicks(754) adds only 75.4 µs, the
            // smallest tick count in the method, so this is the earliest of the 160 ms values.
            migrationBuilder.UpdateData(
                table: "Vaccines",
                keyColumn: "Id",
                keyValue: new Guid("70000000-0000-0000-0000-000000000001"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(754));

            // The step from 754 to 3591 ticks is 2837 ticks, or 283.7 µs. The remaining Vaccines
            // rows then rise by 11, 4 and 3 ticks.
            migrationBuilder.UpdateData(
                table: "Vaccines",
                keyColumn: "Id",
                keyValue: new Guid("70000000-0000-0000-0000-000000000002"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(3591));

            migrationBuilder.UpdateData(
                table: "Vaccines",
                keyColumn: "Id",
                keyValue: new Guid("70000000-0000-0000-0000-000000000003"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(3602));

            migrationBuilder.UpdateData(
                table: "Vaccines",
                keyColumn: "Id",
                keyValue: new Guid("70000000-0000-0000-0000-000000000004"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(3606));

            // This is the final update. After it Down returns, and the table drop plus these 52
            // single-row updates are all the work this method does.
            migrationBuilder.UpdateData(
                table: "Vaccines",
                keyColumn: "Id",
                keyValue: new Guid("70000000-0000-0000-0000-000000000005"),
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 24, 44, 160, DateTimeKind.Utc).AddTicks(3609));
        }
    }
}
