using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    public partial class MedicalHistoryDiseasesToProblemList : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"INSERT INTO [dbo].[PatientConditions] ([Id], [PatientId], [ConditionCode], [ConditionName], [Category], [ClinicalStatus],
    [VerificationStatus], [Severity], [RecordedDate], [ChronicId], [TenantId], [CreatedAt], [ModifiedAt], [IsDeleted], [Version])
SELECT NEWID(), h.[PatientId], N'', LEFT(COALESCE(c.[Name], m.[Name]), 500), 0, 0, 3, 1,
    COALESCE(h.[LastReviewedAt], h.[CreatedAt]), c.[Id], h.[TenantId], COALESCE(h.[LastReviewedAt], h.[CreatedAt]), NULL, 0, 1
FROM [dbo].[PatientMedicalHistories] h
CROSS APPLY (VALUES
    (h.[HasDiabetes], CAST('c4a0f6a1-0001-4d6e-9b1a-6e0f00000001' AS uniqueidentifier), N'Diabetes'),
    (h.[HasHypertension], CAST('c4a0f6a1-0002-4d6e-9b1a-6e0f00000002' AS uniqueidentifier), N'Hypertension'),
    (h.[HasHeartDisease], CAST('c4a0f6a1-0003-4d6e-9b1a-6e0f00000003' AS uniqueidentifier), N'Heart disease'),
    (h.[HasAsthma], CAST('c4a0f6a1-0004-4d6e-9b1a-6e0f00000004' AS uniqueidentifier), N'Asthma'),
    (h.[HasEpilepsy], CAST('c4a0f6a1-0005-4d6e-9b1a-6e0f00000005' AS uniqueidentifier), N'Epilepsy'),
    (h.[HasBleedingDisorder], CAST('c4a0f6a1-0012-4d6e-9b1a-6e0f00000012' AS uniqueidentifier), N'Bleeding disorder'),
    (h.[HasInfectiousDisease], CAST(NULL AS uniqueidentifier), N'Infectious disease (hepatitis, HIV)')
) m ([Flag], [ChronicId], [Name])
LEFT JOIN [dbo].[Chronics] c ON c.[Id] = m.[ChronicId]
WHERE h.[IsDeleted] = 0 AND m.[Flag] = 1
    AND NOT EXISTS (SELECT 1 FROM [dbo].[PatientConditions] x
        WHERE x.[PatientId] = h.[PatientId] AND x.[IsDeleted] = 0
            AND (x.[ChronicId] = m.[ChronicId] OR x.[ConditionName] = COALESCE(c.[Name], m.[Name])));");

            migrationBuilder.DropColumn(
                name: "HasAsthma",
                table: "PatientMedicalHistories");

            migrationBuilder.DropColumn(
                name: "HasBleedingDisorder",
                table: "PatientMedicalHistories");

            migrationBuilder.DropColumn(
                name: "HasDiabetes",
                table: "PatientMedicalHistories");

            migrationBuilder.DropColumn(
                name: "HasEpilepsy",
                table: "PatientMedicalHistories");

            migrationBuilder.DropColumn(
                name: "HasHeartDisease",
                table: "PatientMedicalHistories");

            migrationBuilder.DropColumn(
                name: "HasHypertension",
                table: "PatientMedicalHistories");

            migrationBuilder.DropColumn(
                name: "HasInfectiousDisease",
                table: "PatientMedicalHistories");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "HasAsthma",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasBleedingDisorder",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasDiabetes",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasEpilepsy",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasHeartDisease",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasHypertension",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasInfectiousDisease",
                table: "PatientMedicalHistories",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
    }
}
