/*
 * Builds the runtime EF Core model for ClientDbContext once, in the static constructor, and
 * exposes the finished model through Instance. Initialize runs three passes in a fixed order: it
 * creates all 35 entity types, then links them with foreign keys, then attaches each type's
 * annotations. Customize then sets a tenant query filter on every entity listed by
 * OfflineTenantFilters, and FinalizeModel runs last. An AppContext switch decides whether
 * Initialize runs on the calling thread or on a separate thread with a larger stack that is joined
 * before Customize.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;

#pragma warning disable 219, 612, 618
#nullable disable

namespace ValmeRex.Data.CompiledModels.Client
{
    /// <summary>
    /// Ties this model to ClientDbContext so EF Core can pair the model with that context type.
    /// </summary>
    [DbContextAttribute(typeof(global::ValmeRex.Data.DbContext.ClientDbContext))]
    public class ClientDbContextModel : RuntimeModel
    {
        /// <summary>
        /// Set once in the static constructor; when true, Initialize, Customize and FinalizeModel
        /// all run on the thread that triggers type initialization.
        /// </summary>
        private static readonly bool _useOldBehavior31751;
        /// <summary>
        /// Written only by the static constructor, which the runtime runs once, so every reader of
        /// Instance sees the same finalized model.
        /// </summary>
        private static ClientDbContextModel _instance;

        static ClientDbContextModel()
        {
            var thisType = typeof(ClientDbContextModel);
            // TryGetSwitch returns false when the switch is absent, and the && then leaves the
            // flag false, so only an explicit true selects the single-thread path.
            _useOldBehavior31751 =
                AppContext.TryGetSwitch("Microsoft.EntityFrameworkCore.Issue31751", out var enabled31751) && enabled31751;
            if (_useOldBehavior31751)
            {
                var model = new ClientDbContextModel();
                model.Initialize();
                model.Customize();
                _instance = (ClientDbContextModel)model.FinalizeModel();
            }
            else
            {
                var model = new ClientDbContextModel();
                // Initialize runs on a new thread whose stack size is 10 * 1024 * 1024 =
                // 10,485,760 bytes instead of the default stack size for a new thread.
                var thread = new Thread(
                    () =>
                    {
                        model.Initialize();
                    },
                    10 * 1024 * 1024);
                thread.Start();
                // Join blocks until Initialize has finished, so Customize never looks up entity
                // types that have not been created yet.
                thread.Join();
                model.Customize();
                // FinalizeModel returns an IModel, so the result is cast back before it is stored
                // as the shared instance.
                _instance = (ClientDbContextModel)model.FinalizeModel();
            }
        }

        /// <summary>
        /// Only the static constructor calls this private constructor, so no second model can be
        /// built; entityTypeCount 35 matches the 35 Create calls in Initialize.
        /// </summary>
        private ClientDbContextModel()
            : base(skipDetectChanges: false, modelId: new Guid("24809510-e6e3-4741-87d1-efe8fa1fefeb"), entityTypeCount: 35, typeConfigurationCount: 0)
        {
        }

        /// <summary>
        /// The singleton instance of this model.
        /// </summary>
        public static IModel Instance => _instance;

        /// <summary>
        /// The three passes must stay in this order, because a foreign key needs both of its entity
        /// types, and annotations are added only after every key exists.
        /// </summary>
        private void Initialize()
        {
            // Each Create call registers one entity type on this model, and the returned object is
            // the handle the later passes pass to CreateForeignKey and CreateAnnotations.
            var appUser = AppUserEntityType.Create(this);
            var bloodType = BloodTypeEntityType.Create(this);
            var booking = BookingEntityType.Create(this);
            var bookingResource = BookingResourceEntityType.Create(this);
            var chatConversation = ChatConversationEntityType.Create(this);
            var chatMessage = ChatMessageEntityType.Create(this);
            var chatParticipant = ChatParticipantEntityType.Create(this);
            var chronic = ChronicEntityType.Create(this);
            var clinicalRule = ClinicalRuleEntityType.Create(this);
            var deviceSyncStateRecord = DeviceSyncStateRecordEntityType.Create(this);
            var diagnosis = DiagnosisEntityType.Create(this);
            var employee = EmployeeEntityType.Create(this);
            var enumerationFactory = EnumerationFactoryEntityType.Create(this);
            var examination = ExaminationEntityType.Create(this);
            var examinationDiagnosis = ExaminationDiagnosisEntityType.Create(this);
            var examinationIcdCode = ExaminationIcdCodeEntityType.Create(this);
            var gender = GenderEntityType.Create(this);
            var icdCode = IcdCodeEntityType.Create(this);
            var job = JobEntityType.Create(this);
            var medicalInvestigation = MedicalInvestigationEntityType.Create(this);
            var medication = MedicationEntityType.Create(this);
            var medicationType = MedicationTypeEntityType.Create(this);
            var medicationUsage = MedicationUsageEntityType.Create(this);
            var patient = PatientEntityType.Create(this);
            var patientCondition = PatientConditionEntityType.Create(this);
            var prescription = PrescriptionEntityType.Create(this);
            var prescriptionTemplate = PrescriptionTemplateEntityType.Create(this);
            var prescriptionTemplateItem = PrescriptionTemplateItemEntityType.Create(this);
            var recurringBookingRule = RecurringBookingRuleEntityType.Create(this);
            var reportTemplate = ReportTemplateEntityType.Create(this);
            var tenant = TenantEntityType.Create(this);
            var treatmentSeries = TreatmentSeriesEntityType.Create(this);
            var userTenant = UserTenantEntityType.Create(this);
            var visitInBody = VisitInBodyEntityType.Create(this);
            var visitMedicalInvestigation = VisitMedicalInvestigationEntityType.Create(this);

            // Each call goes through the entity type that holds the key and passes that entity
            // first and the referenced entity second; for example, Booking gets four keys, to
            // employee, patient, bookingResource and treatmentSeries.
            AppUserEntityType.CreateForeignKey1(appUser, employee);
            BookingEntityType.CreateForeignKey1(booking, employee);
            BookingEntityType.CreateForeignKey2(booking, patient);
            BookingEntityType.CreateForeignKey3(booking, bookingResource);
            BookingEntityType.CreateForeignKey4(booking, treatmentSeries);
            ChatMessageEntityType.CreateForeignKey1(chatMessage, chatConversation);
            ChatParticipantEntityType.CreateForeignKey1(chatParticipant, chatConversation);
            EmployeeEntityType.CreateForeignKey1(employee, job);
            ExaminationEntityType.CreateForeignKey1(examination, booking);
            ExaminationDiagnosisEntityType.CreateForeignKey1(examinationDiagnosis, diagnosis);
            ExaminationDiagnosisEntityType.CreateForeignKey2(examinationDiagnosis, examination);
            ExaminationIcdCodeEntityType.CreateForeignKey1(examinationIcdCode, examination);
            ExaminationIcdCodeEntityType.CreateForeignKey2(examinationIcdCode, icdCode);
            MedicationEntityType.CreateForeignKey1(medication, medicationType);
            PatientEntityType.CreateForeignKey1(patient, bloodType);
            PatientEntityType.CreateForeignKey2(patient, gender);
            PatientConditionEntityType.CreateForeignKey1(patientCondition, chronic);
            PatientConditionEntityType.CreateForeignKey2(patientCondition, patient);
            PatientConditionEntityType.CreateForeignKey3(patientCondition, employee);
            PrescriptionEntityType.CreateForeignKey1(prescription, examination);
            PrescriptionEntityType.CreateForeignKey2(prescription, medication);
            PrescriptionEntityType.CreateForeignKey3(prescription, medicationUsage);
            PrescriptionTemplateItemEntityType.CreateForeignKey1(prescriptionTemplateItem, medication);
            PrescriptionTemplateItemEntityType.CreateForeignKey2(prescriptionTemplateItem, medicationUsage);
            PrescriptionTemplateItemEntityType.CreateForeignKey3(prescriptionTemplateItem, prescriptionTemplate);
            RecurringBookingRuleEntityType.CreateForeignKey1(recurringBookingRule, patient);
            RecurringBookingRuleEntityType.CreateForeignKey2(recurringBookingRule, bookingResource);
            RecurringBookingRuleEntityType.CreateForeignKey3(recurringBookingRule, treatmentSeries);
            TreatmentSeriesEntityType.CreateForeignKey1(treatmentSeries, patient);
            UserTenantEntityType.CreateForeignKey1(userTenant, tenant);
            UserTenantEntityType.CreateForeignKey2(userTenant, appUser);
            VisitInBodyEntityType.CreateForeignKey1(visitInBody, examination);
            VisitMedicalInvestigationEntityType.CreateForeignKey1(visitMedicalInvestigation, examination);
            VisitMedicalInvestigationEntityType.CreateForeignKey2(visitMedicalInvestigation, medicalInvestigation);

            // Annotations are applied once per entity type, covering the same 35 types created
            // above.
            AppUserEntityType.CreateAnnotations(appUser);
            BloodTypeEntityType.CreateAnnotations(bloodType);
            BookingEntityType.CreateAnnotations(booking);
            BookingResourceEntityType.CreateAnnotations(bookingResource);
            ChatConversationEntityType.CreateAnnotations(chatConversation);
            ChatMessageEntityType.CreateAnnotations(chatMessage);
            ChatParticipantEntityType.CreateAnnotations(chatParticipant);
            ChronicEntityType.CreateAnnotations(chronic);
            ClinicalRuleEntityType.CreateAnnotations(clinicalRule);
            DeviceSyncStateRecordEntityType.CreateAnnotations(deviceSyncStateRecord);
            DiagnosisEntityType.CreateAnnotations(diagnosis);
            EmployeeEntityType.CreateAnnotations(employee);
            EnumerationFactoryEntityType.CreateAnnotations(enumerationFactory);
            ExaminationEntityType.CreateAnnotations(examination);
            ExaminationDiagnosisEntityType.CreateAnnotations(examinationDiagnosis);
            ExaminationIcdCodeEntityType.CreateAnnotations(examinationIcdCode);
            GenderEntityType.CreateAnnotations(gender);
            IcdCodeEntityType.CreateAnnotations(icdCode);
            JobEntityType.CreateAnnotations(job);
            MedicalInvestigationEntityType.CreateAnnotations(medicalInvestigation);
            MedicationEntityType.CreateAnnotations(medication);
            MedicationTypeEntityType.CreateAnnotations(medicationType);
            MedicationUsageEntityType.CreateAnnotations(medicationUsage);
            PatientEntityType.CreateAnnotations(patient);
            PatientConditionEntityType.CreateAnnotations(patientCondition);
            PrescriptionEntityType.CreateAnnotations(prescription);
            PrescriptionTemplateEntityType.CreateAnnotations(prescriptionTemplate);
            PrescriptionTemplateItemEntityType.CreateAnnotations(prescriptionTemplateItem);
            RecurringBookingRuleEntityType.CreateAnnotations(recurringBookingRule);
            ReportTemplateEntityType.CreateAnnotations(reportTemplate);
            TenantEntityType.CreateAnnotations(tenant);
            TreatmentSeriesEntityType.CreateAnnotations(treatmentSeries);
            UserTenantEntityType.CreateAnnotations(userTenant);
            VisitInBodyEntityType.CreateAnnotations(visitInBody);
            VisitMedicalInvestigationEntityType.CreateAnnotations(visitMedicalInvestigation);

            AddAnnotation("ProductVersion", "10.0.14");
        }

        /// <summary>
        /// Runs after Initialize, so FindEntityType can see every entity type, and before
        /// FinalizeModel, so the filters it sets are part of the finished model.
        /// </summary>
        private void Customize()
        {
            // Reuse the server's tenant filter definitions, built without a server context.
            var emptyRequest = System.Linq.Expressions.Expression.Constant(null, typeof(global::ValmeRex.Data.DbContext.ServerDbContext));
            // Each entry pairs a CLR type with its clinical flag, and Build receives both when it
            // makes that entity's filter.
            foreach (var (type, clinical) in global::ValmeRex.Data.DbContext.OfflineTenantFilters.Entities)
            {
                // Entity types are found by CLR full name; a listed type missing from this model
                // throws here, and because this runs in the static constructor it surfaces as a
                // TypeInitializationException.
                var entityType = FindEntityType(type.FullName)
                    ?? throw new InvalidOperationException("The compiled client model has no " + type.Name + "; regenerate it.");
                // SetAnnotation replaces any earlier QueryFilter annotation with a collection
                // holding exactly one filter, created with a null first argument.
                entityType.SetAnnotation(
                    "QueryFilter",
                    new QueryFilterCollection(new[]
                    {
                        new RuntimeQueryFilter(
                            null,
                            global::ValmeRex.Data.DbContext.OfflineTenantFilters.Build(type, clinical, emptyRequest))
                    }));
            }
        }
    }
}
