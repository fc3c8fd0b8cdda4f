/*
 * Rolls back the clinic-only schema in the migration's Down step by dropping tables one at a time
 * through EF Core's MigrationBuilder. The drops come in two groups. The first group holds tables
 * whose names read as detail, answer or log records. The second group starts at PatientAccounts
 * and holds the tables those names point to, such as Encounters, ServicePackages and Surveys. Each
 * DropTable call only queues an operation, and EF Core emits and runs the resulting SQL in the
 * order written, so this call order is the order the database sees.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    public partial class AddClinicOnlyTables : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // AccountTransactions is dropped here, while PatientAccounts waits for the second
            // group. SQL Server will not drop a table while another table still has a foreign key
            // to it. So a table that others point to has to come after all of them in this list.
            migrationBuilder.DropTable(
                name: "AccountTransactions");

            migrationBuilder.DropTable(
                name: "AdverseEventSuspectEntities");

            migrationBuilder.DropTable(
                name: "AuditChains");

            migrationBuilder.DropTable(
                name: "CcdaDocuments");

            migrationBuilder.DropTable(
                name: "CertificateTemplates");

            migrationBuilder.DropTable(
                name: "CheckInSessions");

            migrationBuilder.DropTable(
                name: "ClinicalPhotos");

            migrationBuilder.DropTable(
                name: "ClinicTasks");

            migrationBuilder.DropTable(
                name: "CohortMembers");

            migrationBuilder.DropTable(
                name: "ConsentDirectiveActors");

            migrationBuilder.DropTable(
                name: "ConsentForms");

            migrationBuilder.DropTable(
                name: "ContentTranslations");

            migrationBuilder.DropTable(
                name: "DirectAddresses");

            migrationBuilder.DropTable(
                name: "DirectMessages");

            migrationBuilder.DropTable(
                name: "Discounts");

            migrationBuilder.DropTable(
                name: "DuplicatePatientCandidates");

            migrationBuilder.DropTable(
                name: "ElectronicSignatures");

            // EncounterParticipants goes here, well ahead of Encounters in the second group. If
            // this table holds a key to Encounters, swapping the two would make the rollback fail.
            migrationBuilder.DropTable(
                name: "EncounterParticipants");

            migrationBuilder.DropTable(
                name: "ExternalCalendarLinks");

            migrationBuilder.DropTable(
                name: "FamilyMedicalHistories");

            migrationBuilder.DropTable(
                name: "FamilyMembers");

            migrationBuilder.DropTable(
                name: "FormAnswers");

            migrationBuilder.DropTable(
                name: "FormularyItems");

            migrationBuilder.DropTable(
                name: "ImagingAttachments");

            migrationBuilder.DropTable(
                name: "Immunizations");

            migrationBuilder.DropTable(
                name: "ImplantableDevices");

            migrationBuilder.DropTable(
                name: "LoyaltyTierConfigs");

            migrationBuilder.DropTable(
                name: "MedicationAdherences");

            migrationBuilder.DropTable(
                name: "OnlineBookingConfigs");

            migrationBuilder.DropTable(
                name: "OnlineBookingRequests");

            migrationBuilder.DropTable(
                name: "OrderSetExecutions");

            migrationBuilder.DropTable(
                name: "PackageSessionUsages");

            migrationBuilder.DropTable(
                name: "PatientCommunicationPreferences");

            migrationBuilder.DropTable(
                name: "PatientConditions");

            migrationBuilder.DropTable(
                name: "PatientDiseaseEnrollments");

            migrationBuilder.DropTable(
                name: "PatientGeolocations");

            migrationBuilder.DropTable(
                name: "PatientMergeLogs");

            migrationBuilder.DropTable(
                name: "PatientMessages");

            migrationBuilder.DropTable(
                name: "PatientRiskScores");

            migrationBuilder.DropTable(
                name: "PaymentTransactions");

            migrationBuilder.DropTable(
                name: "Pharmacies");

            migrationBuilder.DropTable(
                name: "PopulationMetrics");

            migrationBuilder.DropTable(
                name: "PreAuthorizations");

            migrationBuilder.DropTable(
                name: "PredictionResults");

            migrationBuilder.DropTable(
                name: "PreVisitResponses");

            migrationBuilder.DropTable(
                name: "ProcedureRecords");

            migrationBuilder.DropTable(
                name: "ProSubmissions");

            migrationBuilder.DropTable(
                name: "PurchaseApprovals");

            migrationBuilder.DropTable(
                name: "PurgeLogs");

            migrationBuilder.DropTable(
                name: "QualityMeasureReports");

            migrationBuilder.DropTable(
                name: "RecurringAppointments");

            migrationBuilder.DropTable(
                name: "ResearchSubjects");

            migrationBuilder.DropTable(
                name: "ResourceUtilizationLogs");

            migrationBuilder.DropTable(
                name: "RiskFactors");

            migrationBuilder.DropTable(
                name: "ScheduleBlockouts");

            migrationBuilder.DropTable(
                name: "ScheduleSlotTemplates");

            migrationBuilder.DropTable(
                name: "SdohReferrals");

            migrationBuilder.DropTable(
                name: "ServiceOrders");

            migrationBuilder.DropTable(
                name: "ServicePackageItems");

            migrationBuilder.DropTable(
                name: "SocialDeterminants");

            migrationBuilder.DropTable(
                name: "StaffCredentials");

            migrationBuilder.DropTable(
                name: "StaffLeaves");

            migrationBuilder.DropTable(
                name: "StaffShifts");

            migrationBuilder.DropTable(
                name: "SurveyAnswers");

            migrationBuilder.DropTable(
                name: "TreatmentProtocolSteps");

            migrationBuilder.DropTable(
                name: "TwoFactorAttempts");

            migrationBuilder.DropTable(
                name: "TwoFactorConfigs");

            migrationBuilder.DropTable(
                name: "UserSessions");

            migrationBuilder.DropTable(
                name: "VitalSignNormalRanges");

            migrationBuilder.DropTable(
                name: "WaitingListEntries");

            migrationBuilder.DropTable(
                name: "WebhookDeliveries");

            migrationBuilder.DropTable(
                name: "WorkflowExecutionLogs");

            // From here on come tables whose names are the stems of tables dropped above, for
            // example PatientAccounts for AccountTransactions and AdverseEvents for
            // AdverseEventSuspectEntities. Keeping them below the whole first group means nothing
            // dropped earlier can still reference them.
            migrationBuilder.DropTable(
                name: "PatientAccounts");

            migrationBuilder.DropTable(
                name: "AdverseEvents");

            migrationBuilder.DropTable(
                name: "ConsentDirectives");

            migrationBuilder.DropTable(
                name: "ConsentTemplates");

            migrationBuilder.DropTable(
                name: "Encounters");

            migrationBuilder.DropTable(
                name: "FamilyGroups");

            // FormFields and FormSubmissions sit between FormAnswers in the first group and
            // CustomForms near the end. That gives a three-level order: answers, then fields and
            // submissions, then the form itself.
            migrationBuilder.DropTable(
                name: "FormFields");

            migrationBuilder.DropTable(
                name: "FormSubmissions");

            migrationBuilder.DropTable(
                name: "DrugFormularies");

            migrationBuilder.DropTable(
                name: "ImagingStudies");

            migrationBuilder.DropTable(
                name: "MedicationStatements");

            // DiseasePrograms, PopulationCohorts, PredictionModels and the tables after them come
            // only after PatientDiseaseEnrollments, CohortMembers, PredictionResults and
            // TreatmentProtocolSteps were dropped in the first group.
            migrationBuilder.DropTable(
                name: "DiseasePrograms");

            migrationBuilder.DropTable(
                name: "PopulationCohorts");

            migrationBuilder.DropTable(
                name: "PredictionModels");

            migrationBuilder.DropTable(
                name: "PreVisitQuestionnaires");

            migrationBuilder.DropTable(
                name: "ProInstruments");

            migrationBuilder.DropTable(
                name: "PurchaseRequisitions");

            migrationBuilder.DropTable(
                name: "RetentionPolicies");

            migrationBuilder.DropTable(
                name: "ResearchStudies");

            migrationBuilder.DropTable(
                name: "ServicePackages");

            // SurveyQuestions and SurveyResponses are dropped here so that Surveys, the final
            // call, has nothing left in this list that could point to it. SurveyAnswers went
            // earlier for the same reason.
            migrationBuilder.DropTable(
                name: "SurveyQuestions");

            migrationBuilder.DropTable(
                name: "SurveyResponses");

            migrationBuilder.DropTable(
                name: "TreatmentProtocols");

            // EventLogs, WebhookSubscriptions and AutomatedWorkflows follow WebhookDeliveries and
            // WorkflowExecutionLogs from the first group. This keeps each delivery and
            // execution-log table ahead of the table its name refers to.
            migrationBuilder.DropTable(
                name: "EventLogs");

            migrationBuilder.DropTable(
                name: "WebhookSubscriptions");

            migrationBuilder.DropTable(
                name: "AutomatedWorkflows");

            // EpisodesOfCare is among the last drops, after Encounters and every other table
            // above. Any table that references it must have its DropTable placed above this line.
            migrationBuilder.DropTable(
                name: "EpisodesOfCare");

            migrationBuilder.DropTable(
                name: "CustomForms");

            // Surveys closes the list, and after this call none of the tables named in this method
            // remain. A table created alongside these needs its own DropTable placed above every
            // table it references, or SQL Server rejects the drop partway through the rollback.
            migrationBuilder.DropTable(
                name: "Surveys");
        }
    }
}
