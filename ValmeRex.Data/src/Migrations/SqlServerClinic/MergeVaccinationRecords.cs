/*
 * Copies live immunization rows into VaccinationRecords, keeping one row per tenant, patient,
 * vaccine and dose, then drops the Immunizations table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    public partial class MergeVaccinationRecords : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ROW_NUMBER keeps the earliest row per key by AdministeredDate, then CreatedAt; for
            // two dose-2 rows dated March and May, only March is copied. NOT EXISTS skips keys
            // already present, treating two null TenantIds as equal, which plain = would not.
            // LotNumber is cut to 100 characters.
            migrationBuilder.Sql(
            @"WITH source AS (
    SELECT i.*, ROW_NUMBER() OVER (
        PARTITION BY i.[TenantId], i.[PatientId], i.[VaccineId], i.[DoseNumber]
        ORDER BY i.[AdministeredDate], i.[CreatedAt]) AS [Rank]
    FROM [dbo].[Immunizations] i
    WHERE i.[IsDeleted] = 0
)
INSERT INTO [dbo].[VaccinationRecords] ([Id], [PatientId], [VaccineId], [DoseNumber], [AdministeredDate], [BatchNumber],
    [Site], [Route], [AdministeredByEmployeeId], [NextDoseDate], [AdverseReaction], [Notes], [TenantId], [CreatedAt],
    [ModifiedAt], [IsDeleted], [Version])
SELECT s.[Id], s.[PatientId], s.[VaccineId], s.[DoseNumber], s.[AdministeredDate], LEFT(s.[LotNumber], 100),
    s.[AdministrationSite], s.[Route], s.[AdministeredByEmployeeId], s.[NextDoseDate], s.[AdverseReaction], s.[Notes],
    s.[TenantId], s.[CreatedAt], s.[ModifiedAt], 0, s.[Version]
FROM source s
WHERE s.[Rank] = 1
    AND NOT EXISTS (SELECT 1 FROM [dbo].[VaccinationRecords] v
        WHERE (v.[TenantId] = s.[TenantId] OR (v.[TenantId] IS NULL AND s.[TenantId] IS NULL))
            AND v.[PatientId] = s.[PatientId] AND v.[VaccineId] = s.[VaccineId] AND v.[DoseNumber] = s.[DoseNumber]);");

            // This runs after the copy, so rows that were not ranked first or whose key already
            // existed are lost with the table.
            migrationBuilder.DropTable(
                name: "Immunizations");
        }
    }
}
