using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.Definitions;
using ValmeRex.Reporting.Implementations;
using ValmeRex.Reporting.Interfaces;

namespace ValmeRex.Reporting;

/// <summary>
/// Registers the report pipeline. The definitions are internal to this assembly, so only these
/// methods can register them. Call one of the two per container. Everything is scoped, like the
/// clinic services the definitions read from.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Desktop client: templates are read from the local database and never written, branding is
    /// fixed. The definitions' data services come from the client's own registrations (local or
    /// remote).
    /// </summary>
    public static IServiceCollection AddOfflineCoreReporting(this IServiceCollection services)
    {
        AddDefinitions(services, includeServerOnly: false);
        services.AddScoped<IReportBrandingService, OfflineReportBrandingService>();
        services.AddScoped<IReportTemplateService, OfflineReportTemplateService>();
        services.AddScoped<IReportRenderService, ReportRenderService>();
        return services;
    }

    /// <summary>
    /// Server: templates are stored and edited in the server database, branding comes from the
    /// clinic settings and profile.
    /// </summary>
    public static IServiceCollection AddReporting(this IServiceCollection services)
    {
        AddDefinitions(services, includeServerOnly: true);
        services.AddScoped<IReportBrandingService, ReportBrandingService>();
        services.AddScoped<IReportTemplateService, ReportTemplateService>();
        services.AddScoped<IReportRenderService, ReportRenderService>();
        return services;
    }

    /// <summary>
    /// The e-prescription definition reads IEPrescriptionService, which is not offered to the
    /// desktop client (it carries no RemoteService), so only the server registers it.
    /// </summary>
    private static void AddDefinitions(IServiceCollection services, bool includeServerOnly)
    {
        services.AddScoped<IReportDefinition, PrescriptionReportDefinition>();
        services.AddScoped<IReportDefinition, InvoiceReportDefinition>();
        services.AddScoped<IReportDefinition, ReferralReportDefinition>();
        services.AddScoped<IReportDefinition, MedicalCertificateReportDefinition>();
        services.AddScoped<IReportDefinition, PatientStatementReportDefinition>();
        services.AddScoped<IReportDefinition, LabRequisitionReportDefinition>();
        services.AddScoped<IReportDefinition, LabResultReportDefinition>();
        services.AddScoped<IReportDefinition, VisitSummaryReportDefinition>();
        services.AddScoped<IReportDefinition, ImmunizationRecordReportDefinition>();
        services.AddScoped<IReportDefinition, PatientVisitSummaryReportDefinition>();
        if (includeServerOnly)
            services.AddScoped<IReportDefinition, EPrescriptionReportDefinition>();
        services.AddScoped<IReportDefinition, InsuranceClaimReportDefinition>();
        services.AddScoped<IReportDefinition, PriorAuthorizationReportDefinition>();
        services.AddScoped<IReportDefinition, CarePlanReportDefinition>();
        services.AddScoped<IReportDefinition, ConsentFormReportDefinition>();
        services.AddScoped<IReportDefinition, ProcedureNoteReportDefinition>();
        services.AddScoped<IReportDefinition, GrowthChartReportDefinition>();
        services.AddScoped<IReportDefinition, MedicationStatementReportDefinition>();
        services.AddScoped<IReportDefinition, TreatmentPlanReportDefinition>();
        services.AddScoped<IParametricReportDefinition, DailyBookingsReportDefinition>();
        services.AddScoped<IParametricReportDefinition, MonthlyStatsReportDefinition>();
    }
}
