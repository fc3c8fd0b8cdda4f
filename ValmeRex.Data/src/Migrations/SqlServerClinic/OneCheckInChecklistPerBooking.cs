/*
 * Limits each booking to one live check-in session. Up soft-deletes extra live sessions per
 * booking, then swaps the BookingId index for a unique one filtered to live, booked rows. The
 * order matters because the unique index cannot be built while duplicates remain.
 */
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerClinicSchemaDbContext))]
    [Migration("20261116212902_OneCheckInChecklistPerBooking")]
    public partial class OneCheckInChecklistPerBooking : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Keeps rank 1 per booking: latest ModifiedAt (or CreatedAt), then latest CheckInTime,
            // then lowest Id. With three live sessions for one booking, two get IsDeleted = 1.
            migrationBuilder.Sql(
                """
                WITH ranked AS (
                    SELECT [IsDeleted], ROW_NUMBER() OVER (
                        PARTITION BY [BookingId]
                        ORDER BY COALESCE([ModifiedAt], [CreatedAt]) DESC, [CheckInTime] DESC, [Id]) AS [Rank]
                    FROM [CheckInSessions]
                    WHERE [BookingId] IS NOT NULL AND [IsDeleted] = 0)
                UPDATE ranked SET [IsDeleted] = 1 WHERE [Rank] > 1;
                """);

            // The check lets this step run whether or not the old index exists before it is
            // rebuilt under the same name.
            migrationBuilder.Sql(
                """
                IF EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'IX_CheckInSessions_BookingId' AND [object_id] = OBJECT_ID(N'[CheckInSessions]'))
                    DROP INDEX [IX_CheckInSessions_BookingId] ON [CheckInSessions];
                """);

            // The filter leaves deleted and unbooked sessions free to repeat.
            migrationBuilder.CreateIndex(
                name: "IX_CheckInSessions_BookingId",
                table: "CheckInSessions",
                column: "BookingId",
                unique: true,
                filter: "[BookingId] IS NOT NULL AND [IsDeleted] = 0");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_CheckInSessions_BookingId",
                table: "CheckInSessions");

            // Down does not undo the soft-deletes from Up.
            migrationBuilder.CreateIndex(
                name: "IX_CheckInSessions_BookingId",
                table: "CheckInSessions",
                column: "BookingId");
        }
    }
}
