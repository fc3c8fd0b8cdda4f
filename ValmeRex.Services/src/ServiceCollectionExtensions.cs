/*
 * Registers the application's service layer with Microsoft.Extensions.DependencyInjection through
 * two IServiceCollection extension methods: one for an offline core client and one for the full
 * clinic host. Each method only adds service descriptors and returns the same collection, so
 * nothing is built until a provider resolves a type. Most services are scoped, which gives one
 * instance per DI scope. The notifiers, the WhatsApp token protector, the SMS sender and the email
 * sender are singletons that every scope shares. The two methods overlap in many registrations,
 * and the shared chat activity notifier uses TryAdd so a collection given both methods keeps one
 * descriptor for it.
 */
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace ValmeRex.Services;

/// <summary>
/// Static holder for the extension methods. Call one of them on the host's IServiceCollection
/// during startup, before the provider is built, because a provider that is already built does not
/// see descriptors added later.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Builds the smaller registration set. It uses the same implementations as the clinic set for
    /// patients, bookings, lookups, examinations, reports and several others, and Offline*
    /// reference implementations for booking resources, treatment series, medications, employees
    /// and chat. It adds no HTTP clients, auth, tenant, billing or WhatsApp services, so a provider
    /// built from this method alone cannot resolve those service types.
    /// </summary>
    public static IServiceCollection AddOfflineCoreClientServices(this IServiceCollection services)
    {
        // Singleton, so every scope publishes to and observes the same notifier instance.
        // AddClinicServices adds this same descriptor again, so a collection given both methods
        // holds two, and a single-service resolve returns the one added last.
        services.AddSingleton<IQueueChangeNotifier, InProcessQueueChangeNotifier>();

        services.AddScoped<IPatientService, PatientService>();
        services.AddScoped<IBookingService, BookingService>();
        services.AddScoped<ICallerIdService, CallerIdService>();
        // Offline reference implementation bound to the same interface the clinic set binds to its
        // online implementation. Consumers depend only on IBookingResourceService and get
        // whichever variant the host registered; the same holds for treatment series, medications,
        // employees and chat below.
        services.AddScoped<IBookingResourceService, OfflineBookingResourceReferenceService>();
        services.AddScoped<ITreatmentSeriesService, OfflineTreatmentSeriesReferenceService>();
        services.AddScoped<ILookupService, LookupService>();
        services.AddScoped<IExaminationService, ExaminationService>();
        services.AddScoped<IMedicationService, OfflineMedicationReferenceService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IReportService, ReportService>();
        services.AddScoped<IReportExportService, ReportExportService>();
        services.AddScoped<IEmployeeService, OfflineEmployeeReferenceService>();
        services.AddScoped<IPatientConditionService, PatientConditionService>();
        // Chat here uses OfflineChatService, and unlike the clinic set there is no IChatDirectory
        // registration.
        services.AddScoped<IChatService, OfflineChatService>();
        services.AddScoped<IPrescriptionTemplateService, PrescriptionTemplateService>();
        // TryAddSingleton adds the notifier only when no IChatActivityNotifier descriptor exists
        // yet. A host that registered its own notifier first keeps it, and calling both extension
        // methods leaves just one descriptor.
        services.TryAddSingleton<IChatActivityNotifier, InProcessChatActivityNotifier>();
        // Returns the same collection so further registrations can be chained onto the call.
        return services;
    }

    /// <summary>
    /// Builds the full clinic registration set. It covers core clinical services with their online
    /// implementations, HTTP-backed integrations, identity and tenant management, subscriptions and
    /// billing, WhatsApp messaging, an SMS relay and a long list of feature services. Order matters
    /// only where TryAdd is used or a service type is added more than once; otherwise each
    /// descriptor is independent and nothing is created until resolve time.
    /// </summary>
    public static IServiceCollection AddClinicServices(this IServiceCollection services)
    {
        services.AddSingleton<IQueueChangeNotifier, InProcessQueueChangeNotifier>();
        services.AddScoped<IPatientService, PatientService>();
        services.AddScoped<IBookingService, BookingService>();
        services.AddScoped<ICallerIdService, CallerIdService>();
        services.AddScoped<IBookingResourceService, BookingResourceService>();
        services.AddScoped<ITreatmentSeriesService, TreatmentSeriesService>();
        services.AddScoped<ILookupService, LookupService>();
        services.AddScoped<IExaminationService, ExaminationService>();
        services.AddScoped<IMedicationService, MedicationService>();
        // AddHttpClient registers MedicationCatalogUpdateService as a typed client.
        // IHttpClientFactory creates a configured HttpClient for each resolve and pools the
        // handlers underneath. The five-minute timeout covers each whole request, so a slow
        // catalog download is allowed, and a request that runs over it ends with a
        // TaskCanceledException.
        services.AddHttpClient<IMedicationCatalogUpdateService, MedicationCatalogUpdateService>(client =>
        {
            client.Timeout = TimeSpan.FromMinutes(5);
            // ParseAdd checks the product token when a client is configured and throws
            // FormatException on an invalid value. A bad value here therefore fails each time a
            // client is created, not at startup.
            client.DefaultRequestHeaders.UserAgent.ParseAdd("ValmeRex-MedicationCatalog/1.0");
        });
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IReportService, ReportService>();
        services.AddScoped<IReportExportService, ReportExportService>();
        services.AddScoped<IEmployeeService, EmployeeService>();
        services.AddScoped<IMedicalServicesService, MedicalServicesService>();
        // Auth, invitations, account email and external sign-in are all scoped. They are created
        // per scope alongside the singleton email sender below.
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<ITenantInvitationService, TenantInvitationService>();
        services.AddScoped<IAccountEmailService, AccountEmailService>();
        services.AddScoped<IExternalSignInService, ExternalSignInService>();
        // Singleton sender shared by every scope. Its own dependencies must be singleton or
        // transient, because a singleton holding a scoped service fails scope validation.
        services.AddSingleton<IEmailSender, SmtpEmailSender>();
        services.AddScoped<IClientSessionStore, ClientSessionStore>();
        services.AddScoped<ITenantService, TenantService>();
        // The service type here is ValmeRexManagementService itself, so consumers must request
        // that exact type to receive ClinicManagementService. The other ValmeRex-prefixed
        // registrations further down follow the same pattern.
        services.AddScoped<ValmeRexManagementService, ClinicManagementService>();
        services.AddScoped<ValmeRexTypeModuleConfigurationService, ClinicTypeModuleConfigurationService>();
        services.AddScoped<ValmeRexProfileService, ClinicProfileService>();
        services.AddScoped<IExaminationSpecialtyService, ExaminationSpecialtyService>();
        services.AddScoped<IPlatformAdminAuthService, PlatformAdminAuthService>();
        services.AddScoped<IPlatformDirectoryService, PlatformDirectoryService>();
        services.AddScoped<ISubscriptionPlanService, SubscriptionPlanService>();
        // IBillingGatewayService is bound to the Stripe implementation, while Paymob gets its own
        // typed HTTP client and billing service. Both billing paths are therefore available, and
        // consumers pick one by the interface they request.
        services.AddScoped<IBillingGatewayService, StripeBillingGatewayService>();
        // Typed client with a 30-second timeout per request. PaymobClient instances come from the
        // HTTP client factory on each resolve rather than from a shared instance.
        services.AddHttpClient<IPaymobClient, PaymobClient>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(30);
        });
        services.AddScoped<IPaymobBillingService, PaymobBillingService>();
        services.AddScoped<ITenantSubscriptionService, TenantSubscriptionService>();
        services.AddScoped<ValmeRexSubscriptionService, ClinicSubscriptionService>();
        services.AddScoped<IAddOnService, AddOnService>();

        // WhatsApp Business embedded signup. The HTTP client talks to Meta with a bounded timeout
        // so a hung Meta call never parks a request thread.
        services.AddSingleton<IWhatsAppTokenProtector, AesWhatsAppTokenProtector>();
        services.AddHttpClient<IWhatsAppClient, MetaWhatsAppClient>(client => client.Timeout = TimeSpan.FromSeconds(30));
        // Concrete registrations with no interface. Classes that need these take the concrete type
        // in their constructors, and everything resolved in the same scope shares one instance of
        // each.
        services.AddScoped<WhatsAppClinicContext>();
        services.AddScoped<WhatsAppMessageComposer>();
        services.AddScoped<WhatsAppContactDirectory>();
        services.AddScoped<WhatsAppOutbox>();
        services.AddScoped<WhatsAppBookingNotifier>();
        services.AddScoped<WhatsAppWebhookProcessor>();
        services.AddScoped<IWhatsAppWebhookReceiver, WhatsAppWebhookReceiver>();
        // The account service is registered once as its concrete type, and the two interfaces
        // below forward to it through factories. Within a scope, IWhatsAppAccountService and
        // IWhatsAppSignupService therefore return the very same instance. Registering each
        // interface with AddScoped<I, T> would instead create two separate instances per scope.
        services.AddScoped<WhatsAppAccountService>();
        services.AddScoped<IWhatsAppAccountService>(provider => provider.GetRequiredService<WhatsAppAccountService>());
        services.AddScoped<IWhatsAppSignupService>(provider => provider.GetRequiredService<WhatsAppAccountService>());
        services.AddScoped<IWhatsAppTemplateService, WhatsAppTemplateService>();
        services.AddScoped<IWhatsAppInboxService, WhatsAppInboxService>();
        services.AddScoped<IWhatsAppChatLinkService, WhatsAppChatLinkService>();

        services.AddScoped<IBillingService, BillingService>();
        services.AddScoped<IAuditService, AuditService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<ICalendarService, CalendarService>();
        services.AddScoped<ILabService, LabService>();
        // VisitOrderDispatcher has no interface and is resolved by its concrete type, one per
        // scope.
        services.AddScoped<VisitOrderDispatcher>();
        services.AddScoped<IInvestigationCatalogService, InvestigationCatalogService>();
        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<IQueueService, QueueService>();
        services.AddScoped<IDocumentService, DocumentService>();
        services.AddScoped<IExportService, ExportService>();

        services.AddScoped<IInsuranceService, InsuranceService>();
        services.AddScoped<ICommunicationService, CommunicationService>();

        services.AddScoped<IReferralService, ReferralService>();
        services.AddScoped<IBackupService, BackupService>();

        services.AddScoped<IUserSettingsService, UserSettingsService>();
        services.AddScoped<IAllergyService, AllergyService>();
        services.AddScoped<ICertificateService, CertificateService>();
        services.AddScoped<IConsentService, ConsentService>();
        services.AddScoped<ISurveyService, SurveyService>();

        // Remaining complementary services.
        services.AddScoped<ISchedulingService, SchedulingService>();
        // From here on, the feature services are scoped with one implementation per interface.
        // Each is constructed only when a consumer resolves it, so a missing dependency surfaces
        // at first resolve, or at build time if the provider validates on build.
        services.AddScoped<IPackageService, PackageService>();
        services.AddScoped<IDiscountService, DiscountService>();
        services.AddScoped<ITaskService, TaskService>();
        services.AddScoped<ITelehealthService, TelehealthService>();
        services.AddScoped<IGrowthChartService, GrowthChartService>();
        services.AddScoped<ICarePlanService, CarePlanService>();
        services.AddScoped<IRecurringAppointmentService, RecurringAppointmentService>();
        services.AddScoped<IWaitingListService, WaitingListService>();
        services.AddScoped<IExpenseService, ExpenseService>();
        services.AddScoped<IFamilyService, FamilyService>();
        services.AddScoped<IRiskScoringService, RiskScoringService>();
        services.AddScoped<ILoyaltyService, LoyaltyService>();
        services.AddScoped<IEducationService, EducationService>();
        services.AddScoped<IOnlineBookingService, OnlineBookingService>();
        // As with the management service, the service type is the ValmeRex-prefixed class itself,
        // so consumers must ask for ValmeRexalDecisionSupportService to get
        // ClinicalDecisionSupportService.
        services.AddScoped<ValmeRexalDecisionSupportService, ClinicalDecisionSupportService>();
        services.AddScoped<IElectronicSignatureService, ElectronicSignatureService>();
        services.AddScoped<ICustomFormService, CustomFormService>();
        services.AddScoped<IDataRetentionService, DataRetentionService>();
        services.AddScoped<IFhirIntegrationService, FhirIntegrationService>();
        services.AddScoped<IWebhookService, WebhookService>();
        services.AddScoped<IPatientTimelineService, PatientTimelineService>();
        services.AddScoped<IStaffAnalyticsService, StaffAnalyticsService>();
        services.AddScoped<IFinancialReportService, FinancialReportService>();
        services.AddScoped<IResourceUtilizationService, ResourceUtilizationService>();
        services.AddScoped<IAppointmentReminderService, AppointmentReminderService>();
        services.AddScoped<INoShowPredictionService, NoShowPredictionService>();
        services.AddScoped<ISmartSchedulingService, SmartSchedulingService>();
        services.AddScoped<IDiseaseAnalyticsService, DiseaseAnalyticsService>();
        services.AddScoped<IPatientPortalService, PatientPortalService>();
        services.AddScoped<IMedicalImagingService, MedicalImagingService>();
        services.AddScoped<IEPrescribingService, EPrescribingService>();
        services.AddScoped<IIcdCodingService, IcdCodingService>();
        services.AddScoped<IDiseaseProgramService, DiseaseProgramService>();
        services.AddScoped<ITreatmentProtocolService, TreatmentProtocolService>();
        services.AddScoped<ValmeRexalPhotoService, ClinicalPhotoService>();
        services.AddScoped<IProcedureService, ProcedureService>();
        services.AddScoped<IPreVisitQuestionnaireService, PreVisitQuestionnaireService>();
        services.AddScoped<IAutomatedWorkflowService, AutomatedWorkflowService>();
        services.AddScoped<IHealthGoalService, HealthGoalService>();
        services.AddScoped<ValmeRexBranchService, ClinicBranchService>();
        services.AddScoped<IStaffLeaveService, StaffLeaveService>();
        services.AddScoped<IStaffCredentialService, StaffCredentialService>();
        services.AddScoped<IOnlinePaymentService, OnlinePaymentService>();
        services.AddScoped<IPaymentPlanService, PaymentPlanService>();
        services.AddScoped<ICptCodeService, CptCodeService>();
        services.AddScoped<IIncidentReportService, IncidentReportService>();
        services.AddScoped<IWearableDeviceService, WearableDeviceService>();
        services.AddScoped<IExternalCalendarService, ExternalCalendarService>();
        services.AddScoped<IEncounterService, EncounterService>();
        services.AddScoped<IAdverseEventService, AdverseEventService>();
        // The offline set binds this interface to the same implementation, so both hosts share the
        // patient condition behaviour.
        services.AddScoped<IPatientConditionService, PatientConditionService>();
        services.AddScoped<IMedicationStatementService, MedicationStatementService>();
        services.AddScoped<IServiceOrderService, ServiceOrderService>();
        services.AddScoped<IFamilyMedicalHistoryService, FamilyMedicalHistoryService>();
        services.AddScoped<IProService, ProService>();
        services.AddScoped<ICheckInService, CheckInService>();
        services.AddScoped<IPatientCommunicationPreferenceService, PatientCommunicationPreferenceService>();
        services.AddScoped<IMedicationAdherenceService, MedicationAdherenceService>();
        services.AddScoped<IShiftHandoverService, ShiftHandoverService>();
        services.AddScoped<IResourceUtilizationLogService, ResourceUtilizationLogService>();
        services.AddScoped<IPatientAccountService, PatientAccountService>();
        services.AddScoped<IFeeScheduleService, FeeScheduleService>();
        services.AddScoped<IPurchaseApprovalService, PurchaseApprovalService>();

        services.AddScoped<ICcdaDocumentService, CcdaDocumentService>();
        services.AddScoped<IDirectMessagingService, DirectMessagingService>();
        services.AddScoped<IImplantableDeviceService, ImplantableDeviceService>();
        services.AddScoped<IQualityMeasureService, QualityMeasureService>();
        services.AddScoped<IConsentDirectiveService, ConsentDirectiveService>();
        services.AddScoped<IPredictionService, PredictionService>();
        services.AddScoped<IPopulationHealthService, PopulationHealthService>();
        services.AddScoped<IDrugFormularyService, DrugFormularyService>();
        services.AddScoped<ISdohService, SdohService>();
        services.AddScoped<IOrderSetService, OrderSetService>();
        services.AddScoped<IContentTranslationService, ContentTranslationService>();
        services.AddScoped<IPatientMergeService, PatientMergeService>();
        services.AddScoped<IAuditChainService, AuditChainService>();
        services.AddScoped<IPatientGeolocationService, PatientGeolocationService>();
        services.AddScoped<IResearchService, ResearchService>();
        services.AddScoped<IDrugInteractionService, DrugInteractionService>();
        services.AddScoped<ICareEpisodeService, CareEpisodeService>();
        services.AddScoped<IBillingPackageService, BillingPackageService>();
        services.AddScoped<IPatientPackageService, PatientPackageService>();
        services.AddScoped<IDentalChartService, DentalChartService>();
        services.AddScoped<IPatientMedicalHistoryService, PatientMedicalHistoryService>();
        services.AddScoped<ITreatmentPlanService, TreatmentPlanService>();
        services.AddScoped<ICommissionService, CommissionService>();
        services.AddScoped<ICashClosingService, CashClosingService>();
        services.AddScoped<IPerioChartService, PerioChartService>();
        services.AddScoped<ILabCaseService, LabCaseService>();
        services.AddScoped<IRecallService, RecallService>();
        services.AddScoped<ValmeRexalSnippetService, ClinicalSnippetService>();
        services.AddScoped<IPrescriptionTemplateService, PrescriptionTemplateService>();
        // Online chat implementation, where the offline set binds OfflineChatService to the same
        // interface. ClinicChatDirectory, registered just below, exists only in this method.
        services.AddScoped<IChatService, ChatService>();
        // Unlike the singleton WhatsApp token protector, the snapshot token protector is scoped,
        // so each scope builds its own instance.
        services.AddScoped<ISyncSnapshotTokenProtector, SyncSnapshotTokenProtector>();
        services.AddScoped<ISyncSnapshotDownloadService, SyncSnapshotDownloadService>();
        services.AddScoped<IChatDirectory, ClinicChatDirectory>();
        // Same TryAdd as in the offline set. If AddOfflineCoreClientServices already ran on this
        // collection, this line adds nothing and the earlier descriptor stays.
        services.TryAddSingleton<IChatActivityNotifier, InProcessChatActivityNotifier>();
        services.AddScoped<IServiceMaterialService, ServiceMaterialService>();

        // Messaging relay.
        services.TryAddSingleton<ISmsSender, FakeSmsSender>();
        // SMS relay pieces are registered by concrete type only, so each scope gets one SmsOutbox,
        // one PatientMessenger and one AppointmentSmsReminders.
        services.AddScoped<SmsOutbox>();
        services.AddScoped<PatientMessenger>();
        services.AddScoped<AppointmentSmsReminders>();

        // WorkflowRunner is likewise resolved by its concrete type, one per scope.
        services.AddScoped<WorkflowRunner>();

        services.AddScoped<IAssessmentScaleService, AssessmentScaleService>();
        services.AddScoped<IImagingOrderService, ImagingOrderService>();
        services.AddScoped<IOrderResultService, OrderResultService>();
        services.AddScoped<IOpticalShopService, OpticalShopService>();
        services.AddScoped<IPatientRelationshipService, PatientRelationshipService>();
        services.AddScoped<IPregnancyTrackingService, PregnancyTrackingService>();
        services.AddScoped<ISatisfactionSurveyService, SatisfactionSurveyService>();
        services.AddScoped<ITherapySessionService, TherapySessionService>();
        services.AddScoped<IVaccinationService, VaccinationService>();

        services.AddScoped<IEPrescriptionService, EPrescriptionService>();
        services.AddScoped<IMedicalCodingService, MedicalCodingService>();
        services.AddScoped<IQueueDisplayService, QueueDisplayService>();
        services.AddScoped<IDocumentScanService, DocumentScanService>();
        services.AddScoped<IStaffScheduleService, StaffScheduleService>();
        services.AddScoped<IMedicalCertificateService, MedicalCertificateService>();
        services.AddScoped<IChronicDiseaseRegistryService, ChronicDiseaseRegistryService>();
        services.AddScoped<IClaimScrubService, ClaimScrubService>();
        services.AddScoped<ICdsService, CdsService>();
        // Another ValmeRex-prefixed service type, requested directly to obtain
        // ClinicalTranslationService.
        services.AddScoped<ValmeRexalTranslationService, ClinicalTranslationService>();
        services.AddScoped<ILowStockAlertService, LowStockAlertService>();
        services.AddScoped<IFhirService, FhirService>();
        services.AddScoped<IAiDiagnosisService, AiDiagnosisService>();
        services.AddScoped<IWearableService, WearableService>();
        services.AddScoped<IBarcodeService, BarcodeService>();
        services.AddScoped<IProcedureLogService, ProcedureLogService>();
        services.AddScoped<ValmeRexalTemplateService, ClinicalTemplateService>();
        services.AddScoped<ISdohScreeningService, SdohScreeningService>();
        services.AddScoped<IReferralTrackingService, ReferralTrackingService>();
        services.AddScoped<IPriorAuthorizationService, PriorAuthorizationService>();
        services.AddScoped<IRoomUtilizationService, RoomUtilizationService>();
        services.AddScoped<IIncidentReportingService, IncidentReportingService>();
        services.AddScoped<IInfectionControlService, InfectionControlService>();
        services.AddScoped<ValmeRexalPathwayService, ClinicalPathwayService>();
        services.AddScoped<IPurchaseOrderService, PurchaseOrderService>();
        services.AddScoped<ISecureMessagingService, SecureMessagingService>();
        services.AddScoped<IRecallCampaignService, RecallCampaignService>();
        services.AddScoped<INoShowAnalyticsService, NoShowAnalyticsService>();
        services.AddScoped<IEquipmentManagementService, EquipmentManagementService>();
        services.AddScoped<IExternalResultsImportService, ExternalResultsImportService>();
        services.AddScoped<IPrescriptionRefillService, PrescriptionRefillService>();
        services.AddScoped<IBreakGlassService, BreakGlassService>();
        services.AddScoped<ValmeRexalAlertService, ClinicalAlertService>();
        services.AddScoped<IPatientEducationService, PatientEducationService>();
        services.AddScoped<IRevenueAnalyticsService, RevenueAnalyticsService>();
        services.AddScoped<IPatientStatementService, PatientStatementService>();
        services.AddScoped<IInsuranceFeeScheduleService, InsuranceFeeScheduleService>();
        services.AddScoped<IStaffPerformanceService, StaffPerformanceService>();
        services.AddScoped<IPatientHealthGoalService, PatientHealthGoalService>();
        services.AddScoped<IIntakeFormService, IntakeFormService>();
        services.AddScoped<IFamilyAccountService, FamilyAccountService>();
        services.AddScoped<ILabIntegrationService, LabIntegrationService>();
        services.AddScoped<IPharmacyTransmissionService, PharmacyTransmissionService>();
        services.AddScoped<IDictationService, DictationService>();
        // Last feature registration. The two methods share no common helper, so a service needed
        // by both the offline and the clinic host has to be added to each list.
        services.AddScoped<ICustomReportService, CustomReportService>();

        // Returns the same collection for chaining, matching the offline method.
        return services;
    }
}
