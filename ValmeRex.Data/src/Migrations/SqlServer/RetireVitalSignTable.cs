/*
 * Copies vital-sign data from the VitalSigns table onto Examination rows, then drops VitalSigns,
 * as an EF Core SQL Server migration. For each examination, the UPDATE picks its newest
 * non-deleted VitalSigns row by RecordedAt and maps columns across, such as SystolicBP to
 * BloodPressureHigh and WeightKg to Weight. Examinations with no such row are left unchanged,
 * because CROSS APPLY yields no row for them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class RetireVitalSignTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Migrate the newest VitalSign record of every examination into the Examination vital-sign
            // columns. Only columns still at their entity default (0 / NULL) are touched, so data
            // already stored on the Examination row is never overwritten.
            migrationBuilder.Sql(
                @"UPDATE e SET
    [BloodPressureHigh] = CASE WHEN ISNULL(e.[BloodPressureHigh], 0) = 0 AND v.[SystolicBP] IS NOT NULL THEN v.[SystolicBP] ELSE e.[BloodPressureHigh] END,
    [BloodPressureLow] = CASE WHEN ISNULL(e.[BloodPressureLow], 0) = 0 AND v.[DiastolicBP] IS NOT NULL THEN v.[DiastolicBP] ELSE e.[BloodPressureLow] END,
    [HeartRate] = CASE WHEN ISNULL(e.[HeartRate], 0) = 0 AND v.[HeartRate] IS NOT NULL THEN v.[HeartRate] ELSE e.[HeartRate] END,
    [Temperature] = CASE WHEN ISNULL(e.[Temperature], 0) = 0 AND v.[TemperatureCelsius] IS NOT NULL THEN v.[TemperatureCelsius] ELSE e.[Temperature] END,
    [SpO2] = CASE WHEN ISNULL(e.[SpO2], 0) = 0 AND v.[SpO2] IS NOT NULL THEN v.[SpO2] ELSE e.[SpO2] END,
    [RespiratoryRate] = CASE WHEN ISNULL(e.[RespiratoryRate], 0) = 0 AND v.[RespiratoryRate] IS NOT NULL THEN v.[RespiratoryRate] ELSE e.[RespiratoryRate] END,
    [Weight] = CASE WHEN ISNULL(e.[Weight], 0) = 0 AND v.[WeightKg] IS NOT NULL THEN v.[WeightKg] ELSE e.[Weight] END
FROM [dbo].[Examinations] e
CROSS APPLY (SELECT TOP 1 * FROM [dbo].[VitalSigns] s
    WHERE s.[ExaminationId] = e.[Id] AND s.[IsDeleted] = 0
    ORDER BY s.[RecordedAt] DESC) v;");

            // The drop must run after the Sql step, because the UPDATE reads VitalSigns. For
            // example, an Examination with HeartRate 0 and a newest reading of 72 ends with 72,
            // while one already holding 80 keeps 80.
            migrationBuilder.DropTable(
                name: "VitalSigns");
        }
    }
}
