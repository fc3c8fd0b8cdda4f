namespace ValmeRex.Data.Models;

/// <summary>
/// Each value has the same text as its identifier. The arrays and default lists below refer to the
/// constants rather than to literals.
/// </summary>
public static class ClinicModules
{
    // Core modules — available for ALL clinic types
    public const string Patients = "Patients";
    public const string Bookings = "Bookings";
    public const string Examinations = "Examinations";
    public const string Lab = "Lab";
    public const string Medications = "Medications";
    public const string Billing = "Billing";
    /// <summary>
    /// Every default list except Custom's includes Insurance, even though it sits outside the
    /// shared core set.
    /// </summary>
    public const string Insurance = "Insurance";
    public const string Referrals = "Referrals";
    public const string Inventory = "Inventory";
    public const string Communication = "Communication";
    public const string Queue = "Queue";
    public const string Calendar = "Calendar";
    public const string Documents = "Documents";
    public const string Reports = "Reports";
    public const string AuditTrail = "AuditTrail";
    public const string InBody = "InBody";

    // Specialty modules
    public const string Vaccinations = "Vaccinations";              // Pediatric
    public const string GrowthCharts = "GrowthCharts";             // Pediatric
    public const string DentalChart = "DentalChart";               // Dental
    public const string Periodontal = "Periodontal";               // Dental
    public const string DentalLab = "DentalLab";                   // Dental
    public const string OpticalShop = "OpticalShop";               // Ophthalmology
    /// <summary>
    /// Rheumatology defaults also include this module.
    /// </summary>
    public const string TherapySessions = "TherapySessions";       // Orthopedic, Psychiatry
    public const string AssessmentScales = "AssessmentScales";     // Neurology, Psychiatry
    public const string PregnancyTracking = "PregnancyTracking";   // ObGyn
    public const string ImagingOrders = "ImagingOrders";           // Radiology, Urology, Neurology, Pulmonology, GI, Rheumatology, Oncology

    // Cross-cutting modules
    public const string ConsentManagement = "ConsentManagement";   // Informed consent forms
    public const string SatisfactionSurveys = "SatisfactionSurveys"; // Post-visit patient feedback
    public const string CarePlans = "CarePlans";                   // Structured treatment plans
    public const string DrugInteractions = "DrugInteractions";     // Allergy & interaction alerts

    // Advanced clinical modules
    public const string VitalSigns = "VitalSigns";                 // Bedside BP, HR, Temp, SpO2
    public const string ClinicalNotes = "ClinicalNotes";           // Custom EMR notepad per patient
    public const string EPrescribing = "EPrescribing";             // Multi-drug prescriptions with dosage protocol
    public const string MedicalCoding = "MedicalCoding";           // ICD-10 / CDT code search
    public const string PatientTimeline = "PatientTimeline";       // Longitudinal patient summary

    // Operations modules
    public const string QueueDisplay = "QueueDisplay";             // TV tablet patient call
    public const string PatientPortal = "PatientPortal";           // Patient self-service
    public const string Telehealth = "Telehealth";                 // Video consultations
    public const string AppointmentReminders = "AppointmentReminders"; // Auto reminders
    public const string DocumentScanning = "DocumentScanning";     // Mobile doc scanner
    public const string StaffScheduling = "StaffScheduling";       // Shift rotas

    // Specialty & admin modules
    public const string MedicalCertificates = "MedicalCertificates"; // Fitness/sick/disability certs
    public const string ChronicDiseaseRegistry = "ChronicDiseaseRegistry"; // DM/HTN monitoring
    public const string ClaimsScrubbing = "ClaimsScrubbing";       // Pre-audit insurance checks
    public const string OnlinePayments = "OnlinePayments";         // Fawry/Paymob gateway

    // AI-Powered modules
    public const string ClinicalDecisionSupport = "ClinicalDecisionSupport"; // AI chief complaint → DDx
    public const string ClinicalTranslation = "ClinicalTranslation"; // Real-time AR↔EN translation
    public const string LowStockAlerts = "LowStockAlerts"; // Predictive inventory burn-rate
    public const string FhirInteroperability = "FhirInteroperability"; // Bi-directional FHIR API
    public const string AiDiagnosis = "AiDiagnosis"; // AI Smart Diagnosis consent
    public const string WearableDevices = "WearableDevices"; // Apple Watch / Withings ingestion
    public const string BarcodeScanning = "BarcodeScanning"; // Insurance card OCR scan

    // Day-to-day operations
    public const string PrescriptionRefills = "PrescriptionRefills"; // Refill requests & renewals
    public const string OrderSets = "OrderSets";                    // Tentative prescription templates
    public const string PatientMerge = "PatientMerge";              // Duplicate patient merge wizard
    public const string BreakGlass = "BreakGlass";                  // Emergency access overrides
    public const string ClinicalAlerts = "ClinicalAlerts";          // Critical value + drug interaction banners
    public const string PatientEducation = "PatientEducation";      // Multilingual visit instruction sheets

    // Analytics & financials
    public const string ExpenseTracking = "ExpenseTracking";        // Clinic operating expenses
    public const string RevenueAnalytics = "RevenueAnalytics";      // Revenue trends & services breakdown
    public const string PatientStatements = "PatientStatements";     // Patient account statements
    public const string InsuranceFeeSchedules = "InsuranceFeeSchedules"; // Contracted payer pricing
    public const string StaffPerformance = "StaffPerformance";      // Doctor/nurse throughput analytics

    // Engagement & booking coordination
    public const string HealthGoals = "HealthGoals";                // Patient wellness goals tracking
    public const string IntakeForms = "IntakeForms";                // Pre-visit intake & arrival check-in
    public const string AppointmentWaitlist = "AppointmentWaitlist"; // Slot cancellation waitlist auto-fill
    public const string BookingResources = "BookingResources";      // Room & equipment scheduling
    public const string LoyaltyPoints = "LoyaltyPoints";            // Patient loyalty rewards
    public const string FamilyBilling = "FamilyBilling";            // Family billing groups
    public const string MultiBranch = "MultiBranch";                // Multi-branch network management
    public const string ReportBuilder = "ReportBuilder";            // Custom report builder
    public const string ShiftHandover = "ShiftHandover";            // Nurse shift handover notes

    // Batch 4 (new sprints)
    public const string AllergyManagement = "AllergyManagement";
    public const string ProblemList = "ProblemList";
    public const string ProcedureLog = "ProcedureLog";
    public const string ClinicalTemplates = "ClinicalTemplates";
    public const string SdohScreening = "SdohScreening";
    public const string TaskManagement = "TaskManagement";
    public const string ReferralTracking = "ReferralTracking";
    public const string PriorAuthorization = "PriorAuthorization";
    public const string RoomUtilization = "RoomUtilization";
    public const string PatientCheckIn = "PatientCheckIn";
    public const string IncidentReporting = "IncidentReporting";
    public const string InfectionControl = "InfectionControl";
    public const string QualityMeasures = "QualityMeasures";
    public const string ClinicalPathways = "ClinicalPathways";
    public const string PaymentPlans = "PaymentPlans";
    public const string PurchaseOrders = "PurchaseOrders";
    public const string SecureMessaging = "SecureMessaging";
    public const string RecallCampaigns = "RecallCampaigns";
    public const string PopulationHealth = "PopulationHealth";
    public const string NoShowAnalytics = "NoShowAnalytics";
    public const string EquipmentManagement = "EquipmentManagement";
    public const string ExternalResultsImport = "ExternalResultsImport";
    public const string LabIntegration = "LabIntegration";
    public const string PharmacyTransmission = "PharmacyTransmission";
    public const string SpeechDictation = "SpeechDictation";

    /// <summary>
    /// WhatsApp patient condition (changed/unchanged reply). Locked per clinic; separate add-on.
    /// </summary>
    public const string WhatsApp = "WhatsApp";

    /// <summary>
    /// Modules that must never appear in the core /admin/settings/modules toggle matrix.
    /// </summary>
    public static readonly string[] AddOnModules = [WhatsApp];

    /// <summary>
    /// Data models only — no service, UI, sidebar, or RBAC policy exists; keep hidden from admin.
    /// Do not remove constants (audit history).
    /// </summary>
    public static readonly string[] RetiredModules =
    [
        SdohScreening,
        LabIntegration,
        PharmacyTransmission,
        WearableDevices
    ];

    /// <summary>
    /// Partial backends (e.g. claims scrubbing in ClaimService) without full admin/UI/RBAC wiring.
    /// </summary>
    public static readonly string[] UnfinishedModules =
    [
        AiDiagnosis,
        ClinicalDecisionSupport,
        SpeechDictation,
        ClinicalTranslation,
        ClaimsScrubbing,
        Telehealth,
        OnlinePayments,
        PopulationHealth,
        QualityMeasures,
    ];

    /// <summary>
    /// Modules grouped for admin UI display.
    /// </summary>
    public static readonly ModuleGroup[] ModuleGroups =
    [
        new("ModuleGroupCore", [Patients, Bookings, Examinations, Lab, Medications, Billing, Insurance, Referrals, Inventory, Communication, Queue, Calendar, Documents, Reports, AuditTrail, InBody]),
        new("ModuleGroupSpecialty", [Vaccinations, GrowthCharts, DentalChart, Periodontal, DentalLab, OpticalShop, TherapySessions, AssessmentScales, PregnancyTracking, ImagingOrders]),
        new("ModuleGroupCrossCutting", [ConsentManagement, SatisfactionSurveys, CarePlans, DrugInteractions]),
        new("ModuleGroupAdvanced", [VitalSigns, ClinicalNotes, EPrescribing, MedicalCoding, PatientTimeline, QueueDisplay, PatientPortal, AppointmentReminders, DocumentScanning, StaffScheduling, MedicalCertificates, ChronicDiseaseRegistry, LowStockAlerts, FhirInteroperability, BarcodeScanning]),
        new("ModuleGroupExtended", [PrescriptionRefills, OrderSets, PatientMerge, BreakGlass, ClinicalAlerts, PatientEducation, ExpenseTracking, RevenueAnalytics, PatientStatements, InsuranceFeeSchedules, StaffPerformance, HealthGoals, IntakeForms, AppointmentWaitlist, BookingResources, LoyaltyPoints, FamilyBilling, MultiBranch, ReportBuilder, ShiftHandover]),
        new("ModuleGroupBatch4", [AllergyManagement, ProblemList, ProcedureLog, ClinicalTemplates, TaskManagement, ReferralTracking, PriorAuthorization, RoomUtilization, PatientCheckIn, IncidentReporting, InfectionControl, ClinicalPathways, PaymentPlans, PurchaseOrders, SecureMessaging, RecallCampaigns, NoShowAnalytics, EquipmentManagement, ExternalResultsImport]),
    ];

    /// <summary>
    /// LabelKey is a lookup key such as ModuleGroupCore, not display text. Across all groups each
    /// module appears exactly once. Every constant is listed except those in AddOnModules,
    /// RetiredModules and UnfinishedModules, so a new module must be added to a group or it stays
    /// out of the admin display.
    /// </summary>
    public sealed record ModuleGroup(string LabelKey, string[] Modules);

    /// <summary>
    /// Every call builds a new array, so callers may modify the result. Every list starts with the
    /// shared core set, and none contains an add-on, retired or unfinished module. For example,
    /// GeneralPractice gives 17 core keys plus 4, so 21 keys. Dental gives 17 plus 19, so 36 keys.
    /// Custom gives the 17 core keys alone.
    /// </summary>
    public static string[] GetDefaultModules(ClinicType clinicType)
    {
        // Lab, Insurance and Inventory are not part of core. Custom gets none of them, Dental,
        // Psychiatry and Radiology get no Lab, and several specialties get no Inventory.
        // ReportBuilder is in core although its admin group is Extended.
        var core = new[]
        {
            Patients, Bookings, Examinations, Medications, Billing, Reports, ReportBuilder, Calendar, Queue, Documents, Communication,
            Referrals, AuditTrail, ConsentManagement, SatisfactionSurveys, CarePlans, DrugInteractions
        };

        // Any clinic type without an arm throws here, while the billing and coding defaults below
        // fall back silently. A new ClinicType value therefore needs an arm in this switch.
        return clinicType switch
        {
            ClinicType.GeneralPractice => [.. core, Lab, Insurance, Inventory, InBody],
            ClinicType.Dental =>
            [
                .. core,
                Insurance, Inventory, DentalChart, Periodontal, ClinicModules.DentalLab,
                BookingResources, AppointmentWaitlist, AppointmentReminders, RecallCampaigns, PaymentPlans,
                ClinicalNotes, ClinicalTemplates, EPrescribing, AllergyManagement,
                ExpenseTracking, RevenueAnalytics, StaffPerformance,
                LowStockAlerts, PurchaseOrders
            ],
            ClinicType.Ophthalmology => [.. core, Lab, Insurance, Inventory, OpticalShop],
            ClinicType.Dermatology => [.. core, Lab, Insurance, Inventory],
            ClinicType.Orthopedic => [.. core, Lab, Insurance, Inventory, TherapySessions],
            ClinicType.Pediatric => [.. core, Lab, Insurance, Inventory, Vaccinations, GrowthCharts],
            ClinicType.ObGyn => [.. core, Lab, Insurance, Inventory, PregnancyTracking],
            ClinicType.Cardiology => [.. core, Lab, Insurance, Inventory],
            ClinicType.Psychiatry => [.. core, Insurance, TherapySessions, AssessmentScales],
            ClinicType.ENT => [.. core, Lab, Insurance, Inventory],
            ClinicType.Radiology => [.. core, Insurance, ImagingOrders],
            ClinicType.Urology => [.. core, Lab, Insurance, ImagingOrders, ClinicModules.ProcedureLog],
            ClinicType.Neurology => [.. core, Lab, Insurance, ImagingOrders, AssessmentScales],
            ClinicType.Pulmonology => [.. core, Lab, Insurance, ImagingOrders, ChronicDiseaseRegistry],
            ClinicType.Gastroenterology => [.. core, Lab, Insurance, ImagingOrders, ClinicModules.ProcedureLog],
            ClinicType.Endocrinology => [.. core, Lab, Insurance, InBody, ChronicDiseaseRegistry, HealthGoals],
            ClinicType.Rheumatology => [.. core, Lab, Insurance, ImagingOrders, TherapySessions, ChronicDiseaseRegistry],
            ClinicType.Oncology => [.. core, Lab, Insurance, ImagingOrders, ClinicModules.ProcedureLog, ClinicalNotes],
            ClinicType.Custom => core,
            ClinicType.Pharmacy => [.. core, Insurance, Inventory],
            ClinicType.HomeCare => [.. core, Lab, Insurance, Inventory],
            _ => throw new ArgumentOutOfRangeException(nameof(clinicType))
        };
    }

    /// <summary>
    /// Every type not named here bills PerVisit, including GeneralPractice and Custom. Orthopedic
    /// and Psychiatry share PerSession, and both also get TherapySessions by default.
    /// </summary>
    public static BillingModel GetDefaultBillingModel(ClinicType clinicType) => clinicType switch
    {
        ClinicType.Dental => BillingModel.PerTooth,
        ClinicType.Psychiatry => BillingModel.PerSession,
        ClinicType.Orthopedic => BillingModel.PerSession,
        ClinicType.ObGyn => BillingModel.GlobalPeriod,
        _ => BillingModel.PerVisit
    };

    /// <summary>
    /// Dental is the only type that defaults to CDT. Every other type, Custom included, gets ICD10.
    /// </summary>
    public static CodingSystem GetDefaultCodingSystem(ClinicType clinicType) =>
        clinicType == ClinicType.Dental ? CodingSystem.CDT : CodingSystem.ICD10;
}
