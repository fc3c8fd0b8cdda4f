/*
 * Merges patient chronic-condition links and problem-list entries into a single PatientConditions
 * table on SQL Server, then drops the two source tables. Up runs four steps in order. It creates
 * the table or its ChronicId column, then adds keys and indexes, then copies rows, then drops the
 * sources. Every raw SQL step checks for an existing object or row before acting, so those steps
 * skip work already present. The final drops have no such check.
 */
using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer;

[DbContext(typeof(ServerDbContext))]
[Migration("20261024134535_MergeProblemLists")]
public partial class MergeProblemLists : Migration
{
    /// <summary>
    /// Step order matters: the copies need the table and column in place, and the drops must come
    /// after the copies have read the source rows.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The CREATE already includes ChronicId, so the later ALTER only acts when
        // PatientConditions existed beforehand without that column. The foreign key and index on
        // ChronicId in the next batch depend on it.
        migrationBuilder.Sql(
            """
            IF OBJECT_ID(N'[dbo].[PatientConditions]', N'U') IS NULL
            BEGIN
                CREATE TABLE [dbo].[PatientConditions] (
                    [Id] uniqueidentifier NOT NULL,
                    [PatientId] uniqueidentifier NOT NULL,
                    [RecordedByEmployeeId] uniqueidentifier NULL,
                    [EncounterId] uniqueidentifier NULL,
                    [ConditionCode] nvarchar(20) NOT NULL,
                    [ConditionName] nvarchar(500) NOT NULL,
                    [Category] int NOT NULL,
                    [ClinicalStatus] int NOT NULL,
                    [VerificationStatus] int NOT NULL,
                    [Severity] int NOT NULL,
                    [OnsetDate] datetime2 NULL,
                    [AbatementDate] datetime2 NULL,
                    [RecordedDate] datetime2 NOT NULL,
                    [BodySite] nvarchar(200) NULL,
                    [Notes] nvarchar(2000) NULL,
                    [ChronicId] uniqueidentifier NULL,
                    [TenantId] uniqueidentifier NULL,
                    [CreatedAt] datetime2 NOT NULL,
                    [ModifiedAt] datetime2 NULL,
                    [IsDeleted] bit NOT NULL,
                    [Version] int NOT NULL,
                    CONSTRAINT [PK_PatientConditions] PRIMARY KEY ([Id])
                );
            END;

            IF COL_LENGTH(N'[dbo].[PatientConditions]', N'ChronicId') IS NULL
                ALTER TABLE [dbo].[PatientConditions] ADD [ChronicId] uniqueidentifier NULL;
            """
        );

        // This runs as its own batch, so ChronicId already exists when these statements are
        // compiled. Deleting a patient cascades to their conditions. Deleting a chronic or an
        // employee only clears the reference. Each index check matches by name within this table
        // only.
        migrationBuilder.Sql(
            """
            IF OBJECT_ID(N'[dbo].[FK_PatientConditions_Chronics_ChronicId]', N'F') IS NULL
                ALTER TABLE [dbo].[PatientConditions] ADD CONSTRAINT [FK_PatientConditions_Chronics_ChronicId]
                    FOREIGN KEY ([ChronicId]) REFERENCES [dbo].[Chronics] ([Id]) ON DELETE SET NULL;
            IF OBJECT_ID(N'[dbo].[FK_PatientConditions_Employees_RecordedByEmployeeId]', N'F') IS NULL
                ALTER TABLE [dbo].[PatientConditions] ADD CONSTRAINT [FK_PatientConditions_Employees_RecordedByEmployeeId]
                    FOREIGN KEY ([RecordedByEmployeeId]) REFERENCES [dbo].[Employees] ([Id]) ON DELETE SET NULL;
            IF OBJECT_ID(N'[dbo].[FK_PatientConditions_Patients_PatientId]', N'F') IS NULL
                ALTER TABLE [dbo].[PatientConditions] ADD CONSTRAINT [FK_PatientConditions_Patients_PatientId]
                    FOREIGN KEY ([PatientId]) REFERENCES [dbo].[Patients] ([Id]) ON DELETE CASCADE;
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'IX_PatientConditions_ChronicId' AND [object_id] = OBJECT_ID(N'[dbo].[PatientConditions]'))
                CREATE INDEX [IX_PatientConditions_ChronicId] ON [dbo].[PatientConditions] ([ChronicId]);
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'IX_PatientConditions_PatientId' AND [object_id] = OBJECT_ID(N'[dbo].[PatientConditions]'))
                CREATE INDEX [IX_PatientConditions_PatientId] ON [dbo].[PatientConditions] ([PatientId]);
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'IX_PatientConditions_RecordedByEmployeeId' AND [object_id] = OBJECT_ID(N'[dbo].[PatientConditions]'))
                CREATE INDEX [IX_PatientConditions_RecordedByEmployeeId] ON [dbo].[PatientConditions] ([RecordedByEmployeeId]);
            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'IX_PatientConditions_TenantId_PatientId_ClinicalStatus' AND [object_id] = OBJECT_ID(N'[dbo].[PatientConditions]'))
                CREATE INDEX [IX_PatientConditions_TenantId_PatientId_ClinicalStatus] ON [dbo].[PatientConditions] ([TenantId], [PatientId], [ClinicalStatus]);
            """
        );

        // Source Ids are kept, so each NOT EXISTS on Id skips rows copied earlier. A problem-list
        // entry whose Id matches a copied chronic row is also skipped. Chronic rows are copied
        // only when a matching Chronics row exists, with the name cut to 500 characters to fit
        // ConditionName. For problem-list rows, a null DiagnosisCode is replaced because
        // ConditionCode is NOT NULL. Status maps 1→3, 2→5 and 3→1, while a null or unlisted status
        // becomes 0. ChronicId stays null for these rows.
        migrationBuilder.Sql(
            """
            INSERT INTO [dbo].[PatientConditions] ([Id], [PatientId], [ConditionCode], [ConditionName], [Category], [ClinicalStatus],
                [VerificationStatus], [Severity], [RecordedDate], [ChronicId], [TenantId], [CreatedAt], [ModifiedAt], [IsDeleted], [Version])
            SELECT pc.[Id], pc.[PatientId], N'', LEFT(c.[Name], 500), 0, 0, 3, 1, pc.[CreatedAt], pc.[ChronicId], pc.[TenantId],
                pc.[CreatedAt], pc.[ModifiedAt], pc.[IsDeleted], pc.[Version]
            FROM [dbo].[PatientChronics] pc
            INNER JOIN [dbo].[Chronics] c ON c.[Id] = pc.[ChronicId]
            WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PatientConditions] x WHERE x.[Id] = pc.[Id]);

            INSERT INTO [dbo].[PatientConditions] ([Id], [PatientId], [ConditionCode], [ConditionName], [Category], [ClinicalStatus],
                [VerificationStatus], [Severity], [OnsetDate], [AbatementDate], [RecordedDate], [Notes], [TenantId], [CreatedAt],
                [ModifiedAt], [IsDeleted], [Version])
            SELECT p.[Id], p.[PatientId], ISNULL(p.[DiagnosisCode], N''), p.[DiagnosisName], 0,
                CASE p.[Status] WHEN 1 THEN 3 WHEN 2 THEN 5 WHEN 3 THEN 1 ELSE 0 END,
                3, 1, p.[OnsetDate], p.[ResolvedDate], p.[CreatedAt], p.[Notes], p.[TenantId], p.[CreatedAt],
                p.[ModifiedAt], p.[IsDeleted], p.[Version]
            FROM [dbo].[ProblemListEntries] p
            WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PatientConditions] x WHERE x.[Id] = p.[Id]);
            """
        );

        // These drops run after both inserts have read their sources. Unlike the SQL above, they
        // do not first check that the tables exist.
        migrationBuilder.DropTable(name: "PatientChronics");
        migrationBuilder.DropTable(name: "ProblemListEntries");
    }
}
