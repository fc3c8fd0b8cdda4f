/*
 * Collapses the two pairs of examination and patient reference columns on InventoryTransactions
 * into a single pair, keeping the values of the columns suffixed "1" under the unsuffixed names.
 * Up removes the constraints and indexes on the suffixed columns, drops the unsuffixed columns,
 * renames the suffixed ones into their place, then rebuilds the indexes and foreign keys. Down
 * runs the same steps in reverse order. Both directions depend on this ordering, because SQL
 * Server refuses to drop or rename columns that constraints or indexes still use, or to take a
 * name that is already in use.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata;
using ValmeRex.Data.DbContext;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class FixExaminationForeignKeys : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign keys go first, since SQL Server will not drop an index or column that an
            // active constraint depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_InventoryTransactions_Examinations_ExaminationId1",
                table: "InventoryTransactions");

            migrationBuilder.DropForeignKey(
                name: "FK_InventoryTransactions_Patients_PatientId1",
                table: "InventoryTransactions");

            // The indexes are dropped before the renames so that none keeps a "1"-suffixed name
            // pointing at a renamed column.
            migrationBuilder.DropIndex(
                name: "IX_InventoryTransactions_ExaminationId1",
                table: "InventoryTransactions");

            migrationBuilder.DropIndex(
                name: "IX_InventoryTransactions_PatientId1",
                table: "InventoryTransactions");

            // Dropping the unsuffixed columns discards their stored values. Only the values in
            // ExaminationId1 and PatientId1 survive Up.
            migrationBuilder.DropColumn(
                name: "ExaminationId",
                table: "InventoryTransactions");

            migrationBuilder.DropColumn(
                name: "PatientId",
                table: "InventoryTransactions");

            // The rename must come after the drops above. Otherwise the target name ExaminationId
            // would still exist and the rename would collide.
            migrationBuilder.RenameColumn(
                name: "ExaminationId1",
                table: "InventoryTransactions",
                newName: "ExaminationId");

            migrationBuilder.RenameColumn(
                name: "PatientId1",
                table: "InventoryTransactions",
                newName: "PatientId");

            // The indexes are recreated under names matching the renamed columns, before the
            // constraints that rely on them.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryTransactions_ExaminationId",
                table: "InventoryTransactions",
                column: "ExaminationId");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryTransactions_PatientId",
                table: "InventoryTransactions",
                column: "PatientId");

            // NoAction means deleting an examination or patient that transactions still reference
            // fails, rather than cascading to or nulling those transactions.
            migrationBuilder.AddForeignKey(
                name: "FK_InventoryTransactions_Examinations_ExaminationId",
                table: "InventoryTransactions",
                column: "ExaminationId",
                principalTable: "Examinations",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_InventoryTransactions_Patients_PatientId",
                table: "InventoryTransactions",
                column: "PatientId",
                principalTable: "Patients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down starts by removing the constraints and indexes that Up created, for the same
            // dependency reasons as in Up.
            migrationBuilder.DropForeignKey(
                name: "FK_InventoryTransactions_Examinations_ExaminationId",
                table: "InventoryTransactions");

            migrationBuilder.DropForeignKey(
                name: "FK_InventoryTransactions_Patients_PatientId",
                table: "InventoryTransactions");

            migrationBuilder.DropIndex(
                name: "IX_InventoryTransactions_ExaminationId",
                table: "InventoryTransactions");

            migrationBuilder.DropIndex(
                name: "IX_InventoryTransactions_PatientId",
                table: "InventoryTransactions");

            // The surviving columns move back to their suffixed names first, which frees the
            // unsuffixed names for the AddColumn calls below.
            migrationBuilder.RenameColumn(
                name: "ExaminationId",
                table: "InventoryTransactions",
                newName: "ExaminationId1");

            migrationBuilder.RenameColumn(
                name: "PatientId",
                table: "InventoryTransactions",
                newName: "PatientId1");

            // The re-added columns are nullable ints with no values restored, so every existing
            // row gets NULL here after Down.
            migrationBuilder.AddColumn<int>(
                name: "ExaminationId",
                table: "InventoryTransactions",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PatientId",
                table: "InventoryTransactions",
                type: "int",
                nullable: true);

            // The indexes and foreign keys are rebuilt on the suffixed columns, not the newly
            // added ones. The data that Up kept therefore stays constrained.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryTransactions_ExaminationId1",
                table: "InventoryTransactions",
                column: "ExaminationId1");

            migrationBuilder.CreateIndex(
                name: "IX_InventoryTransactions_PatientId1",
                table: "InventoryTransactions",
                column: "PatientId1");

            migrationBuilder.AddForeignKey(
                name: "FK_InventoryTransactions_Examinations_ExaminationId1",
                table: "InventoryTransactions",
                column: "ExaminationId1",
                principalTable: "Examinations",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_InventoryTransactions_Patients_PatientId1",
                table: "InventoryTransactions",
                column: "PatientId1",
                principalTable: "Patients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
