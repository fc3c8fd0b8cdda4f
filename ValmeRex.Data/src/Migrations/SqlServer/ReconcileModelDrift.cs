/*
 * Brings an existing SQL Server database in line with the entity model by adding only what is
 * absent, never dropping or changing anything. Everything happens in one raw T-SQL batch passed to
 * the migration builder. The batch first creates whole tables under the dbo schema that do not
 * exist yet, then adds single columns to tables that are expected to exist already. Every
 * statement checks for its object first, so running the batch against a database that already has
 * some or all of these objects skips those parts instead of failing on them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class ReconcileModelDrift : Migration
    {
        /// <summary>
        /// EF Core calls this when the migration is applied. The schema change comes entirely from
        /// the single Sql call below, not from the builder's typed table and column operations, so
        /// it includes only the statements written in that script.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each CREATE TABLE runs only when OBJECT_ID with type 'U' finds no user table of that
            // name. A table that already exists is left exactly as it is, even if its columns
            // differ, because these tables get no column-by-column follow-up. New tables receive
            // only a primary key on Id, with no foreign keys or indexes. Each ALTER line is an IF
            // that guards just that one statement. COL_LENGTH returns NULL when the column is
            // absent, so the column is added once and skipped on later runs. NOT NULL columns
            // carry an unnamed DEFAULT so that rows already in the table get a value when the
            // column is added. Nullable columns are left NULL on those rows.
            migrationBuilder.Sql(
                @"-- Auto-generated additive reconciliation (idempotent). Creates missing tables and columns.
IF OBJECT_ID(N'[dbo].[Allergen]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Allergen] (
        [Id] uniqueidentifier NOT NULL,
        [Category] int NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Description] nvarchar(max) NULL,
        [IsDeleted] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_Allergen] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[CarePlanActivity]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[CarePlanActivity] (
        [Id] uniqueidentifier NOT NULL,
        [ActivityType] int NOT NULL,
        [AssignedToEmployeeId] uniqueidentifier NULL,
        [CarePlanId] uniqueidentifier NOT NULL,
        [CompletedDate] datetime2 NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Description] nvarchar(max) NULL,
        [IsDeleted] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Notes] nvarchar(max) NULL,
        [RelatedEntityId] uniqueidentifier NULL,
        [RelatedEntityType] nvarchar(max) NULL,
        [ScheduledDate] datetime2 NULL,
        [SortOrder] int NOT NULL,
        [Status] int NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Title] nvarchar(max) NOT NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_CarePlanActivity] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[CarePlanTemplate]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[CarePlanTemplate] (
        [Id] uniqueidentifier NOT NULL,
        [Conditions] nvarchar(max) NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Description] nvarchar(max) NULL,
        [DurationDays] int NOT NULL,
        [FollowUpScheduleJson] nvarchar(max) NULL,
        [IsActive] bit NOT NULL,
        [IsDeleted] bit NOT NULL,
        [MedicationsJson] nvarchar(max) NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [Specialty] nvarchar(max) NULL,
        [TasksJson] nvarchar(max) NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_CarePlanTemplate] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[ClinicalNoteTemplate]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[ClinicalNoteTemplate] (
        [Id] uniqueidentifier NOT NULL,
        [BodyTemplate] nvarchar(max) NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [DisplayOrder] int NOT NULL,
        [IsActive] bit NOT NULL,
        [IsDefault] bit NOT NULL,
        [IsDeleted] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [NoteType] int NOT NULL,
        [SectionsJson] nvarchar(max) NULL,
        [Specialty] nvarchar(max) NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_ClinicalNoteTemplate] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[ClinicalRule]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[ClinicalRule] (
        [Id] uniqueidentifier NOT NULL,
        [Condition] nvarchar(max) NOT NULL,
        [ConditionJson] nvarchar(max) NULL,
        [CreatedAt] datetime2 NOT NULL,
        [IsActive] bit NOT NULL,
        [IsDeleted] bit NOT NULL,
        [Message] nvarchar(max) NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [Priority] int NOT NULL,
        [Recommendation] nvarchar(max) NULL,
        [RuleType] int NOT NULL,
        [Severity] int NOT NULL,
        [Specialty] nvarchar(max) NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_ClinicalRule] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[EPrescriptionItem]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[EPrescriptionItem] (
        [Id] uniqueidentifier NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Dosage] nvarchar(max) NOT NULL,
        [DosageCalculation] nvarchar(max) NULL,
        [DurationDays] int NOT NULL,
        [EPrescriptionId] uniqueidentifier NOT NULL,
        [Frequency] nvarchar(max) NOT NULL,
        [Instructions] nvarchar(max) NULL,
        [IsDeleted] bit NOT NULL,
        [MedicationId] uniqueidentifier NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Quantity] int NOT NULL,
        [Refills] int NULL,
        [SubstitutionAllowed] bit NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_EPrescriptionItem] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[EducationalMaterial]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[EducationalMaterial] (
        [Id] uniqueidentifier NOT NULL,
        [Category] int NOT NULL,
        [Content] nvarchar(max) NOT NULL,
        [ContentType] int NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [DisplayOrder] int NOT NULL,
        [ExternalUrl] nvarchar(max) NULL,
        [IsDeleted] bit NOT NULL,
        [IsPublished] bit NOT NULL,
        [Language] nvarchar(max) NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [Specialty] nvarchar(max) NULL,
        [Summary] nvarchar(max) NULL,
        [Tags] nvarchar(max) NULL,
        [TenantId] uniqueidentifier NULL,
        [ThumbnailUrl] nvarchar(max) NULL,
        [Title] nvarchar(max) NOT NULL,
        [Version] int NOT NULL,
        [ViewCount] int NOT NULL,
        CONSTRAINT [PK_EducationalMaterial] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[EquipmentMaintenanceLog]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[EquipmentMaintenanceLog] (
        [Id] uniqueidentifier NOT NULL,
        [Cost] decimal(18,2) NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Description] nvarchar(max) NULL,
        [IsDeleted] bit NOT NULL,
        [MaintenanceType] nvarchar(max) NOT NULL,
        [MedicalEquipmentId] uniqueidentifier NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [NextScheduledDate] datetime2 NULL,
        [Notes] nvarchar(max) NULL,
        [PerformedBy] nvarchar(max) NULL,
        [PerformedDate] datetime2 NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_EquipmentMaintenanceLog] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[ExaminationIcdCode]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[ExaminationIcdCode] (
        [Id] uniqueidentifier NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [ExaminationId] uniqueidentifier NOT NULL,
        [IcdCodeId] uniqueidentifier NOT NULL,
        [IsDeleted] bit NOT NULL,
        [IsPrimary] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Notes] nvarchar(max) NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_ExaminationIcdCode] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[ExpenseCategory]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[ExpenseCategory] (
        [Id] uniqueidentifier NOT NULL,
        [Code] nvarchar(max) NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Description] nvarchar(max) NULL,
        [IsActive] bit NOT NULL,
        [IsDeleted] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [ParentCategoryId] uniqueidentifier NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_ExpenseCategory] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[FeeSchedule]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[FeeSchedule] (
        [Id] uniqueidentifier NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Currency] nvarchar(max) NULL,
        [Description] nvarchar(max) NULL,
        [EffectiveFrom] datetime2 NOT NULL,
        [EffectiveTo] datetime2 NULL,
        [IsActive] bit NOT NULL,
        [IsDeleted] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_FeeSchedule] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[PaymentPlanInstallment]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[PaymentPlanInstallment] (
        [Id] uniqueidentifier NOT NULL,
        [Amount] decimal(18,2) NOT NULL,
        [CreatedAt] datetime2 NOT NULL,
        [DueDate] datetime2 NOT NULL,
        [InstallmentNumber] int NOT NULL,
        [IsDeleted] bit NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [Notes] nvarchar(max) NULL,
        [PaidDate] datetime2 NULL,
        [PaymentId] uniqueidentifier NULL,
        [PaymentPlanId] uniqueidentifier NOT NULL,
        [Status] int NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_PaymentPlanInstallment] PRIMARY KEY ([Id])
    );
END
IF OBJECT_ID(N'[dbo].[Room]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Room] (
        [Id] uniqueidentifier NOT NULL,
        [Capacity] int NOT NULL,
        [Code] nvarchar(max) NULL,
        [CreatedAt] datetime2 NOT NULL,
        [Description] nvarchar(max) NULL,
        [Equipment] nvarchar(max) NULL,
        [IsActive] bit NOT NULL,
        [IsDeleted] bit NOT NULL,
        [Location] nvarchar(max) NULL,
        [ModifiedAt] datetime2 NULL,
        [Name] nvarchar(max) NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [Type] int NOT NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_Room] PRIMARY KEY ([Id])
    );
END
IF COL_LENGTH(N'[dbo].[CarePlans]', N'AssignedByEmployeeId') IS NULL ALTER TABLE [dbo].[CarePlans] ADD [AssignedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[CarePlans]', N'Description') IS NULL ALTER TABLE [dbo].[CarePlans] ADD [Description] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[CarePlans]', N'TemplateId') IS NULL ALTER TABLE [dbo].[CarePlans] ADD [TemplateId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[CarePlans]', N'Title') IS NULL ALTER TABLE [dbo].[CarePlans] ADD [Title] nvarchar(200) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'City') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [City] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'IsActive') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [IsActive] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'Latitude') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [Latitude] float NULL;
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'Longitude') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [Longitude] float NULL;
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'ManagerEmployeeId') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [ManagerEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'Region') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [Region] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicBranches]', N'WorkingHoursJson') IS NULL ALTER TABLE [dbo].[ClinicBranches] ADD [WorkingHoursJson] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'AcknowledgeNotes') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [AcknowledgeNotes] nvarchar(1000) NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'AcknowledgedAt') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [AcknowledgedAt] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'AcknowledgedByEmployeeId') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [AcknowledgedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'ContextJson') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [ContextJson] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'Message') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [Message] nvarchar(2000) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'Recommendation') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [Recommendation] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'RuleId') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [RuleId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[ClinicalAlerts]', N'Severity') IS NULL ALTER TABLE [dbo].[ClinicalAlerts] ADD [Severity] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'AuthoredAt') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [AuthoredAt] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'AuthoredByEmployeeId') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [AuthoredByEmployeeId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'FreeText') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [FreeText] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'IsAddendum') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [IsAddendum] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'IsSigned') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [IsSigned] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'ParentNoteId') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [ParentNoteId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'SignedAt') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [SignedAt] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'StructuredDataJson') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [StructuredDataJson] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[ClinicalNotes]', N'TemplateId') IS NULL ALTER TABLE [dbo].[ClinicalNotes] ADD [TemplateId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[DrugInteractions]', N'Medication1Id') IS NULL ALTER TABLE [dbo].[DrugInteractions] ADD [Medication1Id] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[DrugInteractions]', N'Medication2Id') IS NULL ALTER TABLE [dbo].[DrugInteractions] ADD [Medication2Id] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[DrugInteractions]', N'MedicationId1') IS NULL ALTER TABLE [dbo].[DrugInteractions] ADD [MedicationId1] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[DrugInteractions]', N'MedicationId2') IS NULL ALTER TABLE [dbo].[DrugInteractions] ADD [MedicationId2] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[DrugInteractions]', N'Recommendation') IS NULL ALTER TABLE [dbo].[DrugInteractions] ADD [Recommendation] nvarchar(1000) NULL;
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'DenialReason') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [DenialReason] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'IsControlledSubstance') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [IsControlledSubstance] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'Notes') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [Notes] nvarchar(1000) NULL;
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'PharmacyId') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [PharmacyId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'PrescribedByEmployeeId') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [PrescribedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'PrescribedDate') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [PrescribedDate] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'PrescriptionNumber') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [PrescriptionNumber] nvarchar(100) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[EPrescriptions]', N'SentDate') IS NULL ALTER TABLE [dbo].[EPrescriptions] ADD [SentDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[Examinations]', N'HeartRate') IS NULL ALTER TABLE [dbo].[Examinations] ADD [HeartRate] float NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[Examinations]', N'ObjectiveData') IS NULL ALTER TABLE [dbo].[Examinations] ADD [ObjectiveData] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[Examinations]', N'SpO2') IS NULL ALTER TABLE [dbo].[Examinations] ADD [SpO2] float NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[Examinations]', N'SubjectiveData') IS NULL ALTER TABLE [dbo].[Examinations] ADD [SubjectiveData] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[Expenses]', N'ApprovedByEmployeeId') IS NULL ALTER TABLE [dbo].[Expenses] ADD [ApprovedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[Expenses]', N'CategoryId') IS NULL ALTER TABLE [dbo].[Expenses] ADD [CategoryId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[Expenses]', N'IsRecurring') IS NULL ALTER TABLE [dbo].[Expenses] ADD [IsRecurring] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[Expenses]', N'PaymentMethod') IS NULL ALTER TABLE [dbo].[Expenses] ADD [PaymentMethod] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[Expenses]', N'ReceiptUrl') IS NULL ALTER TABLE [dbo].[Expenses] ADD [ReceiptUrl] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[Expenses]', N'RecurrencePattern') IS NULL ALTER TABLE [dbo].[Expenses] ADD [RecurrencePattern] int NULL;
IF COL_LENGTH(N'[dbo].[Expenses]', N'ReferenceNumber') IS NULL ALTER TABLE [dbo].[Expenses] ADD [ReferenceNumber] nvarchar(200) NULL;
IF COL_LENGTH(N'[dbo].[Expenses]', N'Title') IS NULL ALTER TABLE [dbo].[Expenses] ADD [Title] nvarchar(500) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'FeeScheduleId') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [FeeScheduleId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'FeeScheduleId1') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [FeeScheduleId1] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'InsurancePrice') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [InsurancePrice] decimal(18,2) NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'InsuranceProviderId') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [InsuranceProviderId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'IsActive') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [IsActive] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'MaxPrice') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [MaxPrice] decimal(18,2) NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'MinPrice') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [MinPrice] decimal(18,2) NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'Notes') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [Notes] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'ServiceCode') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [ServiceCode] nvarchar(50) NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'ServiceId') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [ServiceId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'ServiceName') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [ServiceName] nvarchar(300) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[FeeScheduleItems]', N'StandardPrice') IS NULL ALTER TABLE [dbo].[FeeScheduleItems] ADD [StandardPrice] decimal(18,2) NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[FhirExportLogs]', N'HttpStatusCode') IS NULL ALTER TABLE [dbo].[FhirExportLogs] ADD [HttpStatusCode] int NULL;
IF COL_LENGTH(N'[dbo].[FhirExportLogs]', N'RequestPayload') IS NULL ALTER TABLE [dbo].[FhirExportLogs] ADD [RequestPayload] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[FhirExportLogs]', N'ResourceId') IS NULL ALTER TABLE [dbo].[FhirExportLogs] ADD [ResourceId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[FhirExportLogs]', N'ResponsePayload') IS NULL ALTER TABLE [dbo].[FhirExportLogs] ADD [ResponsePayload] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[FhirExportLogs]', N'RetryCount') IS NULL ALTER TABLE [dbo].[FhirExportLogs] ADD [RetryCount] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'AgeMonths') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [AgeMonths] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'Bmi') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [Bmi] float(5) NULL;
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'BmiPercentile') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [BmiPercentile] float NULL;
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'ExaminationId') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [ExaminationId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'HeadCircumferencePercentile') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [HeadCircumferencePercentile] float NULL;
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'HeightPercentile') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [HeightPercentile] float NULL;
IF COL_LENGTH(N'[dbo].[GrowthMeasurements]', N'WeightPercentile') IS NULL ALTER TABLE [dbo].[GrowthMeasurements] ADD [WeightPercentile] float NULL;
IF COL_LENGTH(N'[dbo].[HandoverItems]', N'Category') IS NULL ALTER TABLE [dbo].[HandoverItems] ADD [Category] nvarchar(100) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[HandoverItems]', N'IsActionRequired') IS NULL ALTER TABLE [dbo].[HandoverItems] ADD [IsActionRequired] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[HealthGoalProgresses]', N'RecordedByPatient') IS NULL ALTER TABLE [dbo].[HealthGoalProgresses] ADD [RecordedByPatient] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[IcdCodes]', N'IcdVersion') IS NULL ALTER TABLE [dbo].[IcdCodes] ADD [IcdVersion] nvarchar(max) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[IcdCodes]', N'ParentCode') IS NULL ALTER TABLE [dbo].[IcdCodes] ADD [ParentCode] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'ClosedDate') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [ClosedDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'ImmediateActions') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [ImmediateActions] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'IncidentNumber') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [IncidentNumber] nvarchar(50) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'IncidentType') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [IncidentType] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'InvestigatedByEmployeeId') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [InvestigatedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'Notes') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [Notes] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'PreventiveMeasures') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [PreventiveMeasures] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[IncidentReports]', N'ReportedByEmployeeId') IS NULL ALTER TABLE [dbo].[IncidentReports] ADD [ReportedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[LoyaltyAccounts]', N'LastActivityDate') IS NULL ALTER TABLE [dbo].[LoyaltyAccounts] ADD [LastActivityDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[LoyaltyTransactions]', N'BookingId') IS NULL ALTER TABLE [dbo].[LoyaltyTransactions] ADD [BookingId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[LoyaltyTransactions]', N'InvoiceId') IS NULL ALTER TABLE [dbo].[LoyaltyTransactions] ADD [InvoiceId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[LoyaltyTransactions]', N'ReferenceCode') IS NULL ALTER TABLE [dbo].[LoyaltyTransactions] ADD [ReferenceCode] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[LoyaltyTransactions]', N'Type') IS NULL ALTER TABLE [dbo].[LoyaltyTransactions] ADD [Type] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'Content') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [Content] nvarchar(max) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'EndDate') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [EndDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'IssuedByEmployeeId') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [IssuedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'IssuedDate') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [IssuedDate] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'NumberOfDays') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [NumberOfDays] int NULL;
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'StartDate') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [StartDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[MedicalCertificates]', N'Type') IS NULL ALTER TABLE [dbo].[MedicalCertificates] ADD [Type] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'AssignedBranchId') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [AssignedBranchId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'AssignedRoomId') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [AssignedRoomId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'Category') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [Category] nvarchar(max) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'LastCalibrationDate') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [LastCalibrationDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'Manufacturer') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [Manufacturer] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'Model') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [Model] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'NextCalibrationDate') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [NextCalibrationDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'Status') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [Status] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[MedicalEquipments]', N'WarrantyExpiry') IS NULL ALTER TABLE [dbo].[MedicalEquipments] ADD [WarrantyExpiry] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[OnlinePayments]', N'Last4Digits') IS NULL ALTER TABLE [dbo].[OnlinePayments] ADD [Last4Digits] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OnlinePayments]', N'PaymentMethod') IS NULL ALTER TABLE [dbo].[OnlinePayments] ADD [PaymentMethod] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OnlinePayments]', N'ReceiptUrl') IS NULL ALTER TABLE [dbo].[OnlinePayments] ADD [ReceiptUrl] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OrderSets]', N'ConditionCode') IS NULL ALTER TABLE [dbo].[OrderSets] ADD [ConditionCode] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OrderSets]', N'ConditionName') IS NULL ALTER TABLE [dbo].[OrderSets] ADD [ConditionName] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OrderSets]', N'Specialty') IS NULL ALTER TABLE [dbo].[OrderSets] ADD [Specialty] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'Category') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [Category] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'DefaultInstructions') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [DefaultInstructions] nvarchar(1000) NULL;
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'DefaultPriority') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [DefaultPriority] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'Description') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [Description] nvarchar(500) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'IsRequired') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [IsRequired] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'OrderCode') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [OrderCode] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[OrderSetItems]', N'SortOrder') IS NULL ALTER TABLE [dbo].[OrderSetItems] ADD [SortOrder] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[PatientAllergies]', N'AllergenId') IS NULL ALTER TABLE [dbo].[PatientAllergies] ADD [AllergenId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[PatientEducationAssignments]', N'AssignedByEmployeeId') IS NULL ALTER TABLE [dbo].[PatientEducationAssignments] ADD [AssignedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[PatientEducationAssignments]', N'IsCompleted') IS NULL ALTER TABLE [dbo].[PatientEducationAssignments] ADD [IsCompleted] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[PatientEducationAssignments]', N'MaterialId') IS NULL ALTER TABLE [dbo].[PatientEducationAssignments] ADD [MaterialId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[PatientHealthGoals]', N'GoalType') IS NULL ALTER TABLE [dbo].[PatientHealthGoals] ADD [GoalType] nvarchar(200) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[PatientHealthGoals]', N'SetByEmployeeId') IS NULL ALTER TABLE [dbo].[PatientHealthGoals] ADD [SetByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[PaymentPlans]', N'DaysBetweenInstallments') IS NULL ALTER TABLE [dbo].[PaymentPlans] ADD [DaysBetweenInstallments] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'Category') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [Category] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'CqlExpression') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [CqlExpression] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'DenominatorDescription') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [DenominatorDescription] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'EffectiveFrom') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [EffectiveFrom] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'EffectiveTo') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [EffectiveTo] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'ExclusionCriteria') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [ExclusionCriteria] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'Name') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [Name] nvarchar(300) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'NumeratorDescription') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [NumeratorDescription] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[QualityMeasures]', N'TargetPercentage') IS NULL ALTER TABLE [dbo].[QualityMeasures] ADD [TargetPercentage] decimal(5,2) NULL;
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'IdentifiedNeeds') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [IdentifiedNeeds] nvarchar(1000) NULL;
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'Notes') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [Notes] nvarchar(1000) NULL;
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'ReferralNeeded') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [ReferralNeeded] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'ResponsesJson') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [ResponsesJson] nvarchar(4000) NULL;
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'RiskScore') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [RiskScore] int NULL;
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'ScreenedByEmployeeId') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [ScreenedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'ScreeningTool') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [ScreeningTool] nvarchar(max) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[SdohScreenings]', N'TotalScore') IS NULL ALTER TABLE [dbo].[SdohScreenings] ADD [TotalScore] decimal(18,2) NULL;
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'AcknowledgedAt') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [AcknowledgedAt] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'FromEmployeeId') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [FromEmployeeId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'Notes') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [Notes] nvarchar(2000) NULL;
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'ShiftEndTime') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [ShiftEndTime] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'ShiftStartTime') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [ShiftStartTime] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'Summary') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [Summary] nvarchar(2000) NULL;
IF COL_LENGTH(N'[dbo].[ShiftHandovers]', N'ToEmployeeId') IS NULL ALTER TABLE [dbo].[ShiftHandovers] ADD [ToEmployeeId] uniqueidentifier NOT NULL DEFAULT ('00000000-0000-0000-0000-000000000000');
IF COL_LENGTH(N'[dbo].[TelehealthSessions]', N'EmployeeId') IS NULL ALTER TABLE [dbo].[TelehealthSessions] ADD [EmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[TelehealthSessions]', N'EndedAt') IS NULL ALTER TABLE [dbo].[TelehealthSessions] ADD [EndedAt] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[TelehealthSessions]', N'Provider') IS NULL ALTER TABLE [dbo].[TelehealthSessions] ADD [Provider] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[TelehealthSessions]', N'QualityRating') IS NULL ALTER TABLE [dbo].[TelehealthSessions] ADD [QualityRating] int NULL;
IF COL_LENGTH(N'[dbo].[TelehealthSessions]', N'StartedAt') IS NULL ALTER TABLE [dbo].[TelehealthSessions] ADD [StartedAt] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[VaccinationSchedules]', N'VaccineId1') IS NULL ALTER TABLE [dbo].[VaccinationSchedules] ADD [VaccineId1] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[Vaccines]', N'DaysBetweenDoses') IS NULL ALTER TABLE [dbo].[Vaccines] ADD [DaysBetweenDoses] int NULL;
IF COL_LENGTH(N'[dbo].[Vaccines]', N'Manufacturer') IS NULL ALTER TABLE [dbo].[Vaccines] ADD [Manufacturer] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[Vaccines]', N'StandardDoses') IS NULL ALTER TABLE [dbo].[Vaccines] ADD [StandardDoses] int NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[Vaccines]', N'TargetDisease') IS NULL ALTER TABLE [dbo].[Vaccines] ADD [TargetDisease] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'BloodGlucose') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [BloodGlucose] float NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'Bmi') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [Bmi] float NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'DiastolicBP') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [DiastolicBP] int NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'HasAbnormalValues') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [HasAbnormalValues] bit NOT NULL DEFAULT (0);
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'RecordedAt') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [RecordedAt] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'RecordedByEmployeeId') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [RecordedByEmployeeId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'SpO2') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [SpO2] float NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'SystolicBP') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [SystolicBP] int NULL;
IF COL_LENGTH(N'[dbo].[VitalSigns]', N'TemperatureCelsius') IS NULL ALTER TABLE [dbo].[VitalSigns] ADD [TemperatureCelsius] float NULL;
IF COL_LENGTH(N'[dbo].[WearableDevices]', N'ConnectionSettingsJson') IS NULL ALTER TABLE [dbo].[WearableDevices] ADD [ConnectionSettingsJson] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[WearableDevices]', N'DeviceId') IS NULL ALTER TABLE [dbo].[WearableDevices] ADD [DeviceId] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[WearableDevices]', N'LastSyncDate') IS NULL ALTER TABLE [dbo].[WearableDevices] ADD [LastSyncDate] datetime2 NULL;
IF COL_LENGTH(N'[dbo].[WearableReadings]', N'MetadataJson') IS NULL ALTER TABLE [dbo].[WearableReadings] ADD [MetadataJson] nvarchar(max) NULL;
IF COL_LENGTH(N'[dbo].[WearableReadings]', N'PatientId') IS NULL ALTER TABLE [dbo].[WearableReadings] ADD [PatientId] uniqueidentifier NULL;
IF COL_LENGTH(N'[dbo].[WearableReadings]', N'RawValue') IS NULL ALTER TABLE [dbo].[WearableReadings] ADD [RawValue] nvarchar(max) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[WearableReadings]', N'ReadingType') IS NULL ALTER TABLE [dbo].[WearableReadings] ADD [ReadingType] nvarchar(max) NOT NULL DEFAULT ('');
IF COL_LENGTH(N'[dbo].[WearableReadings]', N'RecordedAt') IS NULL ALTER TABLE [dbo].[WearableReadings] ADD [RecordedAt] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');
IF COL_LENGTH(N'[dbo].[WearableReadings]', N'SyncedAt') IS NULL ALTER TABLE [dbo].[WearableReadings] ADD [SyncedAt] datetime2 NOT NULL DEFAULT ('2000-01-01T00:00:00');");
        }
    }
}
