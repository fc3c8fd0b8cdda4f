/*
 * Holds the whole menu as one static tree that is built once, when the type is initialised. It has
 * twelve groups, each with a key, an icon, a NavSection and a list of leaves. Each leaf has what
 * look like a route, an icon, a key and an optional condition lambda over a context object c.
 * Nothing in this class runs those lambdas; they are only stored. HeadingKeyFor is the one lookup,
 * and it scans the same Groups list to map a relative path back to its group's key. Adding, moving
 * or renaming a leaf therefore changes both the menu data and that mapping.
 */
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>
/// The navigation graph: every routed page a user can open from the menu, grouped by area. A leaf
/// whose page sits behind a <see cref="ModuleGuard"/> shows only while that module is enabled; every
/// leaf also needs page access to its route (<see cref="SessionNavContext.Shows"/>).
/// </summary>
public static class NavCatalog
{
    /// <summary>
    /// Groups and leaves are kept in declaration order, and HeadingKeyFor scans them front to back.
    /// The first nine groups use NavSection.Main and the last three (Staff, Analytics,
    /// Administration) use NavSection.Administration. Every group passes null as its fourth
    /// argument, and each leaf repeats its group's icon. Leaves built with three arguments carry no
    /// condition. Most others call c.Mod with a module name, while /clinic-settings instead tests
    /// c.IsClinicAdministrator. Module names are plain strings that the compiler does not check,
    /// and they need not match the route.
    /// </summary>
    public static IReadOnlyList<NavGroup> Groups { get; } =
    [
        new("Patients", Icons.Material.Outlined.People, NavSection.Main, null,
        [
            new("/patients", Icons.Material.Outlined.People, "Patients"),
            new("/patient-accounts", Icons.Material.Outlined.People, "PatientAccounts"),
            new("/patient-conditions", Icons.Material.Outlined.People, "PatientConditions"),
            new("/patient-geolocation", Icons.Material.Outlined.People, "PatientGeolocation"),
            new("/patient-reported-outcomes", Icons.Material.Outlined.People, "PatientReportedOutcomes"),
            new("/patient-packages", Icons.Material.Outlined.People, "PatientPackages", c => c.Mod("Billing")),
            new("/patient-relationships", Icons.Material.Outlined.People, "PatientRelationships", c => c.Mod("Patients")),
            new("/patient-timeline", Icons.Material.Outlined.People, "PatientTimeline", c => c.Mod("PatientTimeline")),
            new("/allergies", Icons.Material.Outlined.People, "Allergies", c => c.Mod("AllergyManagement")),
            new("/pregnancy-tracking", Icons.Material.Outlined.People, "PregnancyTracking", c => c.Mod("PregnancyTracking")),
            new("/sdoh-screening", Icons.Material.Outlined.People, "SdohScreening", c => c.Mod("SdohScreening")),
            new("/chronic-disease-registry", Icons.Material.Outlined.People, "ChronicDiseaseRegistry", c => c.Mod("ChronicDiseaseRegistry")),
            new("/care-episodes", Icons.Material.Outlined.People, "CareEpisodes"),
            new("/care-plans", Icons.Material.Outlined.People, "CarePlans"),
            new("/assessment-scales", Icons.Material.Outlined.People, "AssessmentScales", c => c.Mod("AssessmentScales")),
            new("/perio", Icons.Material.Outlined.People, "PerioChart", c => c.Mod("Periodontal")),
            new("/therapy-sessions", Icons.Material.Outlined.People, "TherapySessions", c => c.Mod("TherapySessions")),
            new("/treatment-series", Icons.Material.Outlined.People, "TreatmentSeries", c => c.Mod("TherapySessions")),
            new("/health-goals", Icons.Material.Outlined.People, "HealthGoals"),
        ]),
        new("Scheduling", Icons.Material.Outlined.CalendarMonth, NavSection.Main, null,
        [
            new("/queue", Icons.Material.Outlined.CalendarMonth, "Queue", c => c.Mod("Queue")),
            new("/bookings", Icons.Material.Outlined.CalendarMonth, "Bookings"),
            new("/calendar", Icons.Material.Outlined.CalendarMonth, "AppointmentCalendar", c => c.Mod("Calendar")),
            new("/pre-visit-questionnaires", Icons.Material.Outlined.CalendarMonth, "PreVisitQuestionnaires"),
            new("/recall-due", Icons.Material.Outlined.CalendarMonth, "RecallDue"),
            new("/recurring-appointments", Icons.Material.Outlined.CalendarMonth, "RecurringAppointments"),
            new("/scheduling", Icons.Material.Outlined.CalendarMonth, "Scheduling"),
            new("/waiting-list", Icons.Material.Outlined.CalendarMonth, "WaitingList"),
            new("/appointment-reminders", Icons.Material.Outlined.CalendarMonth, "AppointmentReminders", c => c.Mod("AppointmentReminders")),
            new("/booking-resources", Icons.Material.Outlined.CalendarMonth, "BookingResources"),
            new("/external-calendars", Icons.Material.Outlined.CalendarMonth, "ExternalCalendars"),
            new("/queue-display", Icons.Material.Outlined.CalendarMonth, "QueueDisplay", c => c.Mod("QueueDisplay")),
            new("/recall-campaigns", Icons.Material.Outlined.CalendarMonth, "RecallCampaigns", c => c.Mod("RecallCampaigns")),
            new("/staff-schedules", Icons.Material.Outlined.CalendarMonth, "StaffSchedules", c => c.Mod("StaffScheduling")),
        ]),
        new("Clinical", Icons.Material.Outlined.MedicalServices, NavSection.Main, null,
        [
            new("/vital-signs", Icons.Material.Outlined.MedicalServices, "VitalSigns", c => c.Mod("VitalSigns")),
            new("/all-visits", Icons.Material.Outlined.MedicalServices, "AllVisits", c => c.Mod("Examinations")),
            new("/encounters", Icons.Material.Outlined.MedicalServices, "Encounters"),
            new("/encounter", Icons.Material.Outlined.MedicalServices, "SelectBookingAlert", c => c.Mod("Examinations")),
            new("/examinations", Icons.Material.Outlined.MedicalServices, "PatientExamination"),
            new("/clinical-alerts", Icons.Material.Outlined.MedicalServices, "ClinicalDecisionSupport"),
            new("/procedures", Icons.Material.Outlined.MedicalServices, "Procedures"),
            new("/procedure-log", Icons.Material.Outlined.MedicalServices, "ProcedureLog", c => c.Mod("ProcedureLog")),
            new("/snippets", Icons.Material.Outlined.MedicalServices, "QuickText"),
            new("/clinical-pathways", Icons.Material.Outlined.MedicalServices, "ClinicalPathways", c => c.Mod("ClinicalPathways")),
            new("/clinical-templates", Icons.Material.Outlined.MedicalServices, "ClinicalTemplates", c => c.Mod("ClinicalTemplates")),
            new("/clinical-translations", Icons.Material.Outlined.MedicalServices, "ClinicalTranslations", c => c.Mod("ClinicalTranslation")),
            new("/clinical-decision-support", Icons.Material.Outlined.MedicalServices, "ClinicalDecisionSupport", c => c.Mod("ClinicalDecisionSupport")),
            new("/adverse-events", Icons.Material.Outlined.MedicalServices, "AdverseEvents"),
            new("/dictation", Icons.Material.Outlined.MedicalServices, "Dictation", c => c.Mod("SpeechDictation")),
            new("/intake-forms", Icons.Material.Outlined.MedicalServices, "IntakeForms", c => c.Mod("IntakeForms")),
            new("/order-sets", Icons.Material.Outlined.MedicalServices, "OrderSets"),
            new("/service-orders", Icons.Material.Outlined.MedicalServices, "ServiceOrders"),
        ]),
        new("Prescriptions", Icons.Material.Outlined.Medication, NavSection.Main, null,
        [
            new("/medications", Icons.Material.Outlined.Medication, "MedicationList", c => c.Mod("Medications")),
            new("/medication-statements", Icons.Material.Outlined.Medication, "MedicationStatements"),
            new("/medication-adherence", Icons.Material.Outlined.Medication, "MedicationAdherence"),
            new("/prescription-templates", Icons.Material.Outlined.Medication, "PrescriptionTemplates"),
            new("/drug-formulary", Icons.Material.Outlined.Medication, "DrugFormulary"),
            new("/drug-interactions", Icons.Material.Outlined.Medication, "DrugInteractions", c => c.Mod("DrugInteractions")),
            new("/e-prescribing", Icons.Material.Outlined.Medication, "EPrescribing"),
            new("/prescription-refills", Icons.Material.Outlined.Medication, "PrescriptionRefills", c => c.Mod("PrescriptionRefills")),
            new("/pharmacy-transmissions", Icons.Material.Outlined.Medication, "PharmacyTransmissions", c => c.Mod("PharmacyTransmission")),
        ]),
        new("Billing", Icons.Material.Outlined.ReceiptLong, NavSection.Main, null,
        [
            new("/billing", Icons.Material.Outlined.ReceiptLong, "Invoices"),
            new("/cash-closing", Icons.Material.Outlined.ReceiptLong, "CashClosing"),
            new("/commissions", Icons.Material.Outlined.ReceiptLong, "Commissions"),
            new("/cpt-codes", Icons.Material.Outlined.ReceiptLong, "CptCodes"),
            new("/discounts", Icons.Material.Outlined.ReceiptLong, "Discounts"),
            new("/expenses", Icons.Material.Outlined.ReceiptLong, "Expenses"),
            new("/fee-schedules", Icons.Material.Outlined.ReceiptLong, "FeeSchedules"),
            new("/online-payments", Icons.Material.Outlined.ReceiptLong, "OnlinePayments", c => c.Mod("OnlinePayments")),
            new("/payment-plans", Icons.Material.Outlined.ReceiptLong, "PaymentPlans"),
            new("/claim-scrubbing", Icons.Material.Outlined.ReceiptLong, "ClaimScrubbing", c => c.Mod("ClaimsScrubbing")),
            new("/insurance-fee-schedules", Icons.Material.Outlined.ReceiptLong, "InsuranceFeeSchedules", c => c.Mod("InsuranceFeeSchedules")),
            new("/medical-coding", Icons.Material.Outlined.ReceiptLong, "MedicalCoding", c => c.Mod("MedicalCoding")),
            new("/patient-statements", Icons.Material.Outlined.ReceiptLong, "PatientStatements", c => c.Mod("PatientStatements")),
            new("/prior-authorization", Icons.Material.Outlined.ReceiptLong, "PriorAuthorization", c => c.Mod("PriorAuthorization")),
            new("/services", Icons.Material.Outlined.ReceiptLong, "MedicalServices"),
        ]),
        new("Inventory", Icons.Material.Outlined.Inventory2, NavSection.Main, null,
        [
            new("/inventory", Icons.Material.Outlined.Inventory2, "InventoryManagement"),
            new("/purchase-approvals", Icons.Material.Outlined.Inventory2, "PurchaseApprovals"),
            new("/purchase-orders", Icons.Material.Outlined.Inventory2, "PurchaseOrders", c => c.Mod("PurchaseOrders")),
            new("/resource-utilization", Icons.Material.Outlined.Inventory2, "ResourceUtilization"),
            new("/low-stock-alerts", Icons.Material.Outlined.Inventory2, "LowStockAlerts"),
            new("/barcodes", Icons.Material.Outlined.Inventory2, "Barcodes", c => c.Mod("BarcodeScanning")),
            new("/room-utilization", Icons.Material.Outlined.Inventory2, "RoomUtilization"),
        ]),
        new("Lab", Icons.Material.Outlined.Science, NavSection.Main, null,
        [
            new("/lab-cases", Icons.Material.Outlined.Science, "LabCases", c => c.Mod("DentalLab")),
            new("/imaging-orders", Icons.Material.Outlined.Science, "ImagingOrders", c => c.Mod("ImagingOrders")),
            new("/sensor-import", Icons.Material.Outlined.Science, "SensorImport"),
            new("/growth-charts", Icons.Material.Outlined.Science, "GrowthCharts"),
            new("/implantable-devices", Icons.Material.Outlined.Science, "ImplantableDevices"),
            new("/wearable-devices", Icons.Material.Outlined.Science, "WearableDevices"),
        ]),
        new("Documents", Icons.Material.Outlined.Description, NavSection.Main, null,
        [
            new("/ccda-documents", Icons.Material.Outlined.Description, "CcdaDocuments"),
            new("/certificates", Icons.Material.Outlined.Description, "MedicalCertificates", c => c.Mod("MedicalCertificates")),
            new("/consent-directives", Icons.Material.Outlined.Description, "ConsentDirectives"),
            new("/consents", Icons.Material.Outlined.Description, "ConsentForms"),
            new("/content-translations", Icons.Material.Outlined.Description, "ContentTranslations"),
            new("/custom-forms", Icons.Material.Outlined.Description, "CustomForms"),
            new("/documents", Icons.Material.Outlined.Description, "PatientDocuments"),
            new("/export", Icons.Material.Outlined.Description, "Export"),
            new("/reports", Icons.Material.Outlined.Description, "ReportsAndPrinting", c => c.Mod("Reports")),
            new("/surveys", Icons.Material.Outlined.Description, "Surveys"),
            new("/custom-reports", Icons.Material.Outlined.Description, "CustomReports", c => c.Mod("ReportBuilder")),
            new("/document-scanning", Icons.Material.Outlined.Description, "DocumentScanning", c => c.Mod("DocumentScanning")),
            new("/fhir-export", Icons.Material.Outlined.Description, "FhirExport", c => c.Mod("FhirInteroperability")),
            new("/satisfaction-surveys", Icons.Material.Outlined.Description, "SatisfactionSurveys", c => c.Mod("SatisfactionSurveys")),
        ]),
        new("Communication", Icons.Material.Outlined.Forum, NavSection.Main, null,
        [
            new("/communication", Icons.Material.Outlined.Forum, "CommunicationCenter", c => c.Mod("Communication")),
            new("/communication-preferences", Icons.Material.Outlined.Forum, "CommunicationPreferences"),
            new("/telehealth", Icons.Material.Outlined.Forum, "Telehealth", c => c.Mod("Telehealth")),
            new("/secure-messaging", Icons.Material.Outlined.Forum, "SecureMessaging", c => c.Mod("SecureMessaging")),
            new("/direct-messaging", Icons.Material.Outlined.Forum, "DirectMessaging"),
            new("/chat", Icons.Material.Outlined.Forum, "TeamChat"),
            new("/whatsapp/connect", Icons.Material.Outlined.Forum, "WhatsAppConnectTitle"),
            new("/whatsapp/inbox", Icons.Material.Outlined.Forum, "WhatsAppInbox"),
            new("/whatsapp", Icons.Material.Outlined.Forum, "WhatsApp"),
            new("/referrals", Icons.Material.Outlined.Forum, "ReferralManagement", c => c.Mod("Referrals")),
            new("/referral-tracking", Icons.Material.Outlined.Forum, "ReferralTracking", c => c.Mod("ReferralTracking")),
        ]),
        new("Staff", Icons.Material.Outlined.Badge, NavSection.Administration, null,
        [
            new("/employees", Icons.Material.Outlined.Badge, "Staff"),
            new("/shift-handover", Icons.Material.Outlined.Badge, "ShiftHandover", c => c.Mod("ShiftHandover")),
            new("/staff-credentials", Icons.Material.Outlined.Badge, "StaffCredentials"),
            new("/staff-leaves", Icons.Material.Outlined.Badge, "StaffLeaves"),
            new("/users", Icons.Material.Outlined.Badge, "Users"),
            new("/staff-performance", Icons.Material.Outlined.Badge, "StaffPerformance", c => c.Mod("StaffPerformance")),
        ]),
        new("Analytics", Icons.Material.Outlined.Insights, NavSection.Administration, null,
        [
            new("/analytics", Icons.Material.Outlined.Insights, "Analytics"),
            new("/population-health", Icons.Material.Outlined.Insights, "PopulationHealth", c => c.Mod("PopulationHealth")),
            new("/predictions", Icons.Material.Outlined.Insights, "NoShowPredictions"),
            new("/research-studies", Icons.Material.Outlined.Insights, "ResearchStudies"),
            new("/quality-measures", Icons.Material.Outlined.Insights, "QualityMeasures", c => c.Mod("QualityMeasures")),
            new("/no-show-analytics", Icons.Material.Outlined.Insights, "NoShowAnalytics"),
            new("/revenue-analytics", Icons.Material.Outlined.Insights, "RevenueAnalytics", c => c.Mod("RevenueAnalytics")),
            new("/disease-programs", Icons.Material.Outlined.Insights, "DiseasePrograms"),
        ]),
        new("Administration", Icons.Material.Outlined.AdminPanelSettings, NavSection.Administration, null,
        [
            new("/clinic-settings", Icons.Material.Outlined.AdminPanelSettings, "ClinicSettings", c => c.IsClinicAdministrator),
            new("/modules", Icons.Material.Outlined.AdminPanelSettings, "Modules"),
            new("/audit-chain", Icons.Material.Outlined.AdminPanelSettings, "AuditChain"),
            new("/audit-trail", Icons.Material.Outlined.AdminPanelSettings, "AuditTrail", c => c.Mod("AuditTrail")),
            new("/automated-workflows", Icons.Material.Outlined.AdminPanelSettings, "AutomatedWorkflows"),
            new("/subscription", Icons.Material.Outlined.AdminPanelSettings, "Subscription"),
            new("/incident-reports", Icons.Material.Outlined.AdminPanelSettings, "IncidentReporting", c => c.Mod("IncidentReporting")),
            new("/integrations", Icons.Material.Outlined.AdminPanelSettings, "Integrations"),
            new("/patient-portal", Icons.Material.Outlined.AdminPanelSettings, "PatientPortal"),
            new("/admin/report-designer", Icons.Material.Outlined.AdminPanelSettings, "ReportDesigner", c => c.Mod("ReportBuilder")),
            new("/tasks", Icons.Material.Outlined.AdminPanelSettings, "TaskManagement", c => c.Mod("TaskManagement")),
            new("/clinic-profile", Icons.Material.Outlined.AdminPanelSettings, "ClinicProfile"),
            new("/break-glass", Icons.Material.Outlined.AdminPanelSettings, "BreakGlass", c => c.Mod("BreakGlass")),
        ]),
    ];

    /// <summary>
    /// The heading key of the group whose leaf owns the path (its first segment), or null for a path
    /// that belongs to no group.
    /// </summary>
    public static string? HeadingKeyFor(string relativePath)
    {
        // Cuts the text at the first '?' or '#', whichever comes first, then strips every leading
        // and trailing slash, so a query string or fragment never takes part in the match. For
        // example, "/billing/42?tab=2#top" becomes "billing/42", and "patients/" becomes
        // "patients". Only '/' is trimmed, so a path with surrounding spaces keeps them and
        // matches no Href. A null relativePath throws NullReferenceException at the Split call,
        // before any check runs.
        var path = relativePath.Split('?', '#')[0].Trim('/');
        // Empty after trimming means there is no segment to look up. Inputs such as "", "/",
        // "///", "?q=1" and "#top" all end up here.
        if (path.Length == 0)
        {
            // A root or empty path gets the same null answer as a path that no group owns.
            return null;
        }

        // Only the first segment is compared, with a leading slash added back so it has the same
        // shape as the Href values. For example, "billing/42" gives "/billing" and resolves to the
        // Billing group. "whatsapp/inbox" gives "/whatsapp", which matches the /whatsapp leaf and
        // yields Communication. A leaf whose Href itself contains a second slash, such as
        // "/whatsapp/inbox", can therefore never be the leaf that matches; its pages resolve only
        // through a leaf whose Href equals their first segment.
        var first = "/" + path.Split('/')[0];
        // Scans every group and leaf on each call, up to 140 comparisons for a path that matches
        // nothing. The first match in declaration order wins, so if the same Href were ever listed
        // in two groups, the earlier group's key would be returned.
        foreach (var group in Groups)
        {
            // Leaf conditions are never consulted here. A path resolves to its group's key even
            // when the leaf's module is off or the user would not see that leaf in the menu.
            foreach (var item in group.Items)
            {
                // The comparison ignores case, so "/Billing" and "/BILLING" match "/billing". It
                // is still a whole-string test, so "/encounter" and "/encounters" stay distinct:
                // "encounters/7" lands on the /encounters leaf, not /encounter, though both sit in
                // the Clinical group.
                if (string.Equals(item.Href, first, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the group's key, not the leaf's own key. For example, "/vital-signs"
                    // yields the Clinical group's key rather than "VitalSigns".
                    return group.TitleKey;
                }
            }
        }

        // Reached only when no leaf in any group has an Href equal to the first segment, for
        // example "/foo/bar".
        return null;
    }
}
