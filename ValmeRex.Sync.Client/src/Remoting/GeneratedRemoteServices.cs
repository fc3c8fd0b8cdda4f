using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal static class GeneratedRemoteServices
{
    internal static void Register(IServiceCollection services)
    {
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAdverseEventService, RemoteAdverseEventService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAiDiagnosisService, RemoteAiDiagnosisService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAllergyService, RemoteAllergyService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAppointmentReminderService, RemoteAppointmentReminderService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAssessmentScaleService, RemoteAssessmentScaleService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAuditChainService, RemoteAuditChainService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAuditService, RemoteAuditService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAuthService, RemoteAuthService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IAutomatedWorkflowService, RemoteAutomatedWorkflowService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IBackupService, RemoteBackupService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IBarcodeService, RemoteBarcodeService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IBillingPackageService, RemoteBillingPackageService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IBillingService, RemoteBillingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IBookingResourceService, RemoteBookingResourceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IBreakGlassService, RemoteBreakGlassService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICalendarService, RemoteCalendarService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICareEpisodeService, RemoteCareEpisodeService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICarePlanService, RemoteCarePlanService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICashClosingService, RemoteCashClosingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICcdaDocumentService, RemoteCcdaDocumentService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICdsService, RemoteCdsService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICertificateService, RemoteCertificateService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICheckInService, RemoteCheckInService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IChronicDiseaseRegistryService, RemoteChronicDiseaseRegistryService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IClaimScrubService, RemoteClaimScrubService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexBranchService, RemoteClinicBranchService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexManagementService, RemoteClinicManagementService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexSubscriptionService, RemoteClinicSubscriptionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexalDecisionSupportService, RemoteClinicalDecisionSupportService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexalPathwayService, RemoteClinicalPathwayService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexalPhotoService, RemoteClinicalPhotoService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexalSnippetService, RemoteClinicalSnippetService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexalTemplateService, RemoteClinicalTemplateService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ValmeRexalTranslationService, RemoteClinicalTranslationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICommissionService, RemoteCommissionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICommunicationService, RemoteCommunicationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IConsentDirectiveService, RemoteConsentDirectiveService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IConsentService, RemoteConsentService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IContentTranslationService, RemoteContentTranslationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICptCodeService, RemoteCptCodeService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICustomFormService, RemoteCustomFormService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ICustomReportService, RemoteCustomReportService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDataRetentionService, RemoteDataRetentionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDentalChartService, RemoteDentalChartService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDictationService, RemoteDictationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDirectMessagingService, RemoteDirectMessagingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDiscountService, RemoteDiscountService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDiseaseAnalyticsService, RemoteDiseaseAnalyticsService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDiseaseProgramService, RemoteDiseaseProgramService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDocumentScanService, RemoteDocumentScanService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDocumentService, RemoteDocumentService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDrugFormularyService, RemoteDrugFormularyService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IDrugInteractionService, RemoteDrugInteractionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IEPrescribingService, RemoteEPrescribingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IEducationService, RemoteEducationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IEmployeeService, RemoteEmployeeService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IEncounterService, RemoteEncounterService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IEquipmentManagementService, RemoteEquipmentManagementService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IExpenseService, RemoteExpenseService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IExportService, RemoteExportService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IExternalCalendarService, RemoteExternalCalendarService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IExternalResultsImportService, RemoteExternalResultsImportService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IFamilyAccountService, RemoteFamilyAccountService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IFamilyMedicalHistoryService, RemoteFamilyMedicalHistoryService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IFeeScheduleService, RemoteFeeScheduleService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IFhirIntegrationService, RemoteFhirIntegrationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IFhirService, RemoteFhirService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IFinancialReportService, RemoteFinancialReportService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IGrowthChartService, RemoteGrowthChartService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IHealthGoalService, RemoteHealthGoalService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IIcdCodingService, RemoteIcdCodingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IImagingOrderService, RemoteImagingOrderService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IImplantableDeviceService, RemoteImplantableDeviceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IIncidentReportingService, RemoteIncidentReportingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IInfectionControlService, RemoteInfectionControlService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IInsuranceFeeScheduleService, RemoteInsuranceFeeScheduleService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IInsuranceService, RemoteInsuranceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IIntakeFormService, RemoteIntakeFormService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IInventoryService, RemoteInventoryService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IInvestigationCatalogService, RemoteInvestigationCatalogService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ILabCaseService, RemoteLabCaseService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ILabIntegrationService, RemoteLabIntegrationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ILabService, RemoteLabService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ILowStockAlertService, RemoteLowStockAlertService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ILoyaltyService, RemoteLoyaltyService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicalCertificateService, RemoteMedicalCertificateService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicalCodingService, RemoteMedicalCodingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicalImagingService, RemoteMedicalImagingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicalServicesService, RemoteMedicalServicesService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicationAdherenceService, RemoteMedicationAdherenceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicationCatalogUpdateService, RemoteMedicationCatalogUpdateService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicationService, RemoteMedicationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IMedicationStatementService, RemoteMedicationStatementService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.INoShowAnalyticsService, RemoteNoShowAnalyticsService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.INoShowPredictionService, RemoteNoShowPredictionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.INotificationService, RemoteNotificationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IOnlineBookingService, RemoteOnlineBookingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IOnlinePaymentService, RemoteOnlinePaymentService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IOpticalShopService, RemoteOpticalShopService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IOrderResultService, RemoteOrderResultService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IOrderSetService, RemoteOrderSetService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPackageService, RemotePackageService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientAccountService, RemotePatientAccountService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientCommunicationPreferenceService, RemotePatientCommunicationPreferenceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientEducationService, RemotePatientEducationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientGeolocationService, RemotePatientGeolocationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientMedicalHistoryService, RemotePatientMedicalHistoryService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientMergeService, RemotePatientMergeService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientPackageService, RemotePatientPackageService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientPortalService, RemotePatientPortalService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientRelationshipService, RemotePatientRelationshipService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientStatementService, RemotePatientStatementService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPatientTimelineService, RemotePatientTimelineService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPaymentPlanService, RemotePaymentPlanService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPerioChartService, RemotePerioChartService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPharmacyTransmissionService, RemotePharmacyTransmissionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPopulationHealthService, RemotePopulationHealthService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPreVisitQuestionnaireService, RemotePreVisitQuestionnaireService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPredictionService, RemotePredictionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPregnancyTrackingService, RemotePregnancyTrackingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPrescriptionRefillService, RemotePrescriptionRefillService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPriorAuthorizationService, RemotePriorAuthorizationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IProService, RemoteProService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IProcedureLogService, RemoteProcedureLogService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IProcedureService, RemoteProcedureService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPurchaseApprovalService, RemotePurchaseApprovalService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IPurchaseOrderService, RemotePurchaseOrderService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IQualityMeasureService, RemoteQualityMeasureService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IQueueDisplayService, RemoteQueueDisplayService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IQueueService, RemoteQueueService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IRecallCampaignService, RemoteRecallCampaignService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IRecallService, RemoteRecallService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IRecurringAppointmentService, RemoteRecurringAppointmentService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IReferralService, RemoteReferralService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IReferralTrackingService, RemoteReferralTrackingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IResearchService, RemoteResearchService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IResourceUtilizationLogService, RemoteResourceUtilizationLogService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IResourceUtilizationService, RemoteResourceUtilizationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IRevenueAnalyticsService, RemoteRevenueAnalyticsService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IRoomUtilizationService, RemoteRoomUtilizationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISatisfactionSurveyService, RemoteSatisfactionSurveyService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISchedulingService, RemoteSchedulingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISdohScreeningService, RemoteSdohScreeningService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISdohService, RemoteSdohService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISecureMessagingService, RemoteSecureMessagingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IServiceMaterialService, RemoteServiceMaterialService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IServiceOrderService, RemoteServiceOrderService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IShiftHandoverService, RemoteShiftHandoverService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISmartSchedulingService, RemoteSmartSchedulingService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IStaffAnalyticsService, RemoteStaffAnalyticsService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IStaffCredentialService, RemoteStaffCredentialService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IStaffLeaveService, RemoteStaffLeaveService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IStaffPerformanceService, RemoteStaffPerformanceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IStaffScheduleService, RemoteStaffScheduleService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ISurveyService, RemoteSurveyService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITaskService, RemoteTaskService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITelehealthService, RemoteTelehealthService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITenantInvitationService, RemoteTenantInvitationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITherapySessionService, RemoteTherapySessionService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITreatmentPlanService, RemoteTreatmentPlanService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITreatmentProtocolService, RemoteTreatmentProtocolService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.ITreatmentSeriesService, RemoteTreatmentSeriesService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IUserSettingsService, RemoteUserSettingsService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IVaccinationService, RemoteVaccinationService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWaitingListService, RemoteWaitingListService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWearableDeviceService, RemoteWearableDeviceService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWebhookService, RemoteWebhookService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWhatsAppAccountService, RemoteWhatsAppAccountService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWhatsAppChatLinkService, RemoteWhatsAppChatLinkService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWhatsAppInboxService, RemoteWhatsAppInboxService>();
        services.TryAddScoped<global::ValmeRex.Services.Interfaces.IWhatsAppTemplateService, RemoteWhatsAppTemplateService>();

    }

    internal static readonly Type[] Interfaces = new Type[] {
        typeof(global::ValmeRex.Services.Interfaces.IAdverseEventService),
        typeof(global::ValmeRex.Services.Interfaces.IAiDiagnosisService),
        typeof(global::ValmeRex.Services.Interfaces.IAllergyService),
        typeof(global::ValmeRex.Services.Interfaces.IAppointmentReminderService),
        typeof(global::ValmeRex.Services.Interfaces.IAssessmentScaleService),
        typeof(global::ValmeRex.Services.Interfaces.IAuditChainService),
        typeof(global::ValmeRex.Services.Interfaces.IAuditService),
        typeof(global::ValmeRex.Services.Interfaces.IAuthService),
        typeof(global::ValmeRex.Services.Interfaces.IAutomatedWorkflowService),
        typeof(global::ValmeRex.Services.Interfaces.IBackupService),
        typeof(global::ValmeRex.Services.Interfaces.IBarcodeService),
        typeof(global::ValmeRex.Services.Interfaces.IBillingPackageService),
        typeof(global::ValmeRex.Services.Interfaces.IBillingService),
        typeof(global::ValmeRex.Services.Interfaces.IBookingResourceService),
        typeof(global::ValmeRex.Services.Interfaces.IBreakGlassService),
        typeof(global::ValmeRex.Services.Interfaces.ICalendarService),
        typeof(global::ValmeRex.Services.Interfaces.ICareEpisodeService),
        typeof(global::ValmeRex.Services.Interfaces.ICarePlanService),
        typeof(global::ValmeRex.Services.Interfaces.ICashClosingService),
        typeof(global::ValmeRex.Services.Interfaces.ICcdaDocumentService),
        typeof(global::ValmeRex.Services.Interfaces.ICdsService),
        typeof(global::ValmeRex.Services.Interfaces.ICertificateService),
        typeof(global::ValmeRex.Services.Interfaces.ICheckInService),
        typeof(global::ValmeRex.Services.Interfaces.IChronicDiseaseRegistryService),
        typeof(global::ValmeRex.Services.Interfaces.IClaimScrubService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexBranchService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexManagementService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexSubscriptionService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexalDecisionSupportService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexalPathwayService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexalPhotoService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexalSnippetService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexalTemplateService),
        typeof(global::ValmeRex.Services.Interfaces.ValmeRexalTranslationService),
        typeof(global::ValmeRex.Services.Interfaces.ICommissionService),
        typeof(global::ValmeRex.Services.Interfaces.ICommunicationService),
        typeof(global::ValmeRex.Services.Interfaces.IConsentDirectiveService),
        typeof(global::ValmeRex.Services.Interfaces.IConsentService),
        typeof(global::ValmeRex.Services.Interfaces.IContentTranslationService),
        typeof(global::ValmeRex.Services.Interfaces.ICptCodeService),
        typeof(global::ValmeRex.Services.Interfaces.ICustomFormService),
        typeof(global::ValmeRex.Services.Interfaces.ICustomReportService),
        typeof(global::ValmeRex.Services.Interfaces.IDataRetentionService),
        typeof(global::ValmeRex.Services.Interfaces.IDentalChartService),
        typeof(global::ValmeRex.Services.Interfaces.IDictationService),
        typeof(global::ValmeRex.Services.Interfaces.IDirectMessagingService),
        typeof(global::ValmeRex.Services.Interfaces.IDiscountService),
        typeof(global::ValmeRex.Services.Interfaces.IDiseaseAnalyticsService),
        typeof(global::ValmeRex.Services.Interfaces.IDiseaseProgramService),
        typeof(global::ValmeRex.Services.Interfaces.IDocumentScanService),
        typeof(global::ValmeRex.Services.Interfaces.IDocumentService),
        typeof(global::ValmeRex.Services.Interfaces.IDrugFormularyService),
        typeof(global::ValmeRex.Services.Interfaces.IDrugInteractionService),
        typeof(global::ValmeRex.Services.Interfaces.IEPrescribingService),
        typeof(global::ValmeRex.Services.Interfaces.IEducationService),
        typeof(global::ValmeRex.Services.Interfaces.IEmployeeService),
        typeof(global::ValmeRex.Services.Interfaces.IEncounterService),
        typeof(global::ValmeRex.Services.Interfaces.IEquipmentManagementService),
        typeof(global::ValmeRex.Services.Interfaces.IExpenseService),
        typeof(global::ValmeRex.Services.Interfaces.IExportService),
        typeof(global::ValmeRex.Services.Interfaces.IExternalCalendarService),
        typeof(global::ValmeRex.Services.Interfaces.IExternalResultsImportService),
        typeof(global::ValmeRex.Services.Interfaces.IFamilyAccountService),
        typeof(global::ValmeRex.Services.Interfaces.IFamilyMedicalHistoryService),
        typeof(global::ValmeRex.Services.Interfaces.IFeeScheduleService),
        typeof(global::ValmeRex.Services.Interfaces.IFhirIntegrationService),
        typeof(global::ValmeRex.Services.Interfaces.IFhirService),
        typeof(global::ValmeRex.Services.Interfaces.IFinancialReportService),
        typeof(global::ValmeRex.Services.Interfaces.IGrowthChartService),
        typeof(global::ValmeRex.Services.Interfaces.IHealthGoalService),
        typeof(global::ValmeRex.Services.Interfaces.IIcdCodingService),
        typeof(global::ValmeRex.Services.Interfaces.IImagingOrderService),
        typeof(global::ValmeRex.Services.Interfaces.IImplantableDeviceService),
        typeof(global::ValmeRex.Services.Interfaces.IIncidentReportingService),
        typeof(global::ValmeRex.Services.Interfaces.IInfectionControlService),
        typeof(global::ValmeRex.Services.Interfaces.IInsuranceFeeScheduleService),
        typeof(global::ValmeRex.Services.Interfaces.IInsuranceService),
        typeof(global::ValmeRex.Services.Interfaces.IIntakeFormService),
        typeof(global::ValmeRex.Services.Interfaces.IInventoryService),
        typeof(global::ValmeRex.Services.Interfaces.IInvestigationCatalogService),
        typeof(global::ValmeRex.Services.Interfaces.ILabCaseService),
        typeof(global::ValmeRex.Services.Interfaces.ILabIntegrationService),
        typeof(global::ValmeRex.Services.Interfaces.ILabService),
        typeof(global::ValmeRex.Services.Interfaces.ILowStockAlertService),
        typeof(global::ValmeRex.Services.Interfaces.ILoyaltyService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicalCertificateService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicalCodingService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicalImagingService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicalServicesService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicationAdherenceService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicationCatalogUpdateService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicationService),
        typeof(global::ValmeRex.Services.Interfaces.IMedicationStatementService),
        typeof(global::ValmeRex.Services.Interfaces.INoShowAnalyticsService),
        typeof(global::ValmeRex.Services.Interfaces.INoShowPredictionService),
        typeof(global::ValmeRex.Services.Interfaces.INotificationService),
        typeof(global::ValmeRex.Services.Interfaces.IOnlineBookingService),
        typeof(global::ValmeRex.Services.Interfaces.IOnlinePaymentService),
        typeof(global::ValmeRex.Services.Interfaces.IOpticalShopService),
        typeof(global::ValmeRex.Services.Interfaces.IOrderResultService),
        typeof(global::ValmeRex.Services.Interfaces.IOrderSetService),
        typeof(global::ValmeRex.Services.Interfaces.IPackageService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientAccountService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientCommunicationPreferenceService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientEducationService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientGeolocationService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientMedicalHistoryService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientMergeService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientPackageService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientPortalService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientRelationshipService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientStatementService),
        typeof(global::ValmeRex.Services.Interfaces.IPatientTimelineService),
        typeof(global::ValmeRex.Services.Interfaces.IPaymentPlanService),
        typeof(global::ValmeRex.Services.Interfaces.IPerioChartService),
        typeof(global::ValmeRex.Services.Interfaces.IPharmacyTransmissionService),
        typeof(global::ValmeRex.Services.Interfaces.IPopulationHealthService),
        typeof(global::ValmeRex.Services.Interfaces.IPreVisitQuestionnaireService),
        typeof(global::ValmeRex.Services.Interfaces.IPredictionService),
        typeof(global::ValmeRex.Services.Interfaces.IPregnancyTrackingService),
        typeof(global::ValmeRex.Services.Interfaces.IPrescriptionRefillService),
        typeof(global::ValmeRex.Services.Interfaces.IPriorAuthorizationService),
        typeof(global::ValmeRex.Services.Interfaces.IProService),
        typeof(global::ValmeRex.Services.Interfaces.IProcedureLogService),
        typeof(global::ValmeRex.Services.Interfaces.IProcedureService),
        typeof(global::ValmeRex.Services.Interfaces.IPurchaseApprovalService),
        typeof(global::ValmeRex.Services.Interfaces.IPurchaseOrderService),
        typeof(global::ValmeRex.Services.Interfaces.IQualityMeasureService),
        typeof(global::ValmeRex.Services.Interfaces.IQueueDisplayService),
        typeof(global::ValmeRex.Services.Interfaces.IQueueService),
        typeof(global::ValmeRex.Services.Interfaces.IRecallCampaignService),
        typeof(global::ValmeRex.Services.Interfaces.IRecallService),
        typeof(global::ValmeRex.Services.Interfaces.IRecurringAppointmentService),
        typeof(global::ValmeRex.Services.Interfaces.IReferralService),
        typeof(global::ValmeRex.Services.Interfaces.IReferralTrackingService),
        typeof(global::ValmeRex.Services.Interfaces.IResearchService),
        typeof(global::ValmeRex.Services.Interfaces.IResourceUtilizationLogService),
        typeof(global::ValmeRex.Services.Interfaces.IResourceUtilizationService),
        typeof(global::ValmeRex.Services.Interfaces.IRevenueAnalyticsService),
        typeof(global::ValmeRex.Services.Interfaces.IRoomUtilizationService),
        typeof(global::ValmeRex.Services.Interfaces.ISatisfactionSurveyService),
        typeof(global::ValmeRex.Services.Interfaces.ISchedulingService),
        typeof(global::ValmeRex.Services.Interfaces.ISdohScreeningService),
        typeof(global::ValmeRex.Services.Interfaces.ISdohService),
        typeof(global::ValmeRex.Services.Interfaces.ISecureMessagingService),
        typeof(global::ValmeRex.Services.Interfaces.IServiceMaterialService),
        typeof(global::ValmeRex.Services.Interfaces.IServiceOrderService),
        typeof(global::ValmeRex.Services.Interfaces.IShiftHandoverService),
        typeof(global::ValmeRex.Services.Interfaces.ISmartSchedulingService),
        typeof(global::ValmeRex.Services.Interfaces.IStaffAnalyticsService),
        typeof(global::ValmeRex.Services.Interfaces.IStaffCredentialService),
        typeof(global::ValmeRex.Services.Interfaces.IStaffLeaveService),
        typeof(global::ValmeRex.Services.Interfaces.IStaffPerformanceService),
        typeof(global::ValmeRex.Services.Interfaces.IStaffScheduleService),
        typeof(global::ValmeRex.Services.Interfaces.ISurveyService),
        typeof(global::ValmeRex.Services.Interfaces.ITaskService),
        typeof(global::ValmeRex.Services.Interfaces.ITelehealthService),
        typeof(global::ValmeRex.Services.Interfaces.ITenantInvitationService),
        typeof(global::ValmeRex.Services.Interfaces.ITherapySessionService),
        typeof(global::ValmeRex.Services.Interfaces.ITreatmentPlanService),
        typeof(global::ValmeRex.Services.Interfaces.ITreatmentProtocolService),
        typeof(global::ValmeRex.Services.Interfaces.ITreatmentSeriesService),
        typeof(global::ValmeRex.Services.Interfaces.IUserSettingsService),
        typeof(global::ValmeRex.Services.Interfaces.IVaccinationService),
        typeof(global::ValmeRex.Services.Interfaces.IWaitingListService),
        typeof(global::ValmeRex.Services.Interfaces.IWearableDeviceService),
        typeof(global::ValmeRex.Services.Interfaces.IWebhookService),
        typeof(global::ValmeRex.Services.Interfaces.IWhatsAppAccountService),
        typeof(global::ValmeRex.Services.Interfaces.IWhatsAppChatLinkService),
        typeof(global::ValmeRex.Services.Interfaces.IWhatsAppInboxService),
        typeof(global::ValmeRex.Services.Interfaces.IWhatsAppTemplateService)
    };
}
