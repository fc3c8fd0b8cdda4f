/*
 * Produces the visit summary for one examination fetched by id through the examination service. A
 * failed or empty lookup returns the first service error, or a fixed message when there is none.
 * Vital signs and the subjective, objective and follow-up notes go into one Visit row. Diagnoses,
 * prescriptions, investigations and dental procedures are passed on unchanged as separate
 * collections.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class VisitSummaryReportDefinition : IReportDefinition
{
    private readonly IExaminationService _examinationService;
    private readonly IReportBrandingService _brandingService;

    public VisitSummaryReportDefinition(
        IExaminationService examinationService,
        IReportBrandingService brandingService)
    {
        _examinationService = examinationService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.VisitSummary;

    public string SystemTemplateName => "System Visit Summary";

    public string TemplateResourceName => "VisitSummary.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var examinationResult = await _examinationService.GetExaminationByIdAsync(entityId, cancellationToken);
        if (!examinationResult.Valid || examinationResult.Response == null)
        {
            // FirstOrDefault yields null on an empty error list, and the ?? replaces it with the
            // fixed text.
            return OperationResult<ReportRenderPayload>.Failure(examinationResult.Errors.FirstOrDefault() ?? "Examination not found.");
        }

        var exam = examinationResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var visitRow = new VisitSummaryRenderRow
        {
            PatientName = exam.PatientName,
            Date = exam.Date,
            Temperature = exam.Temperature,
            Weight = exam.Weight,
            RespiratoryRate = exam.RespiratoryRate,
            BloodPressureHigh = exam.BloodPressureHigh,
            BloodPressureLow = exam.BloodPressureLow,
            HeartRate = exam.HeartRate,
            SpO2 = exam.SpO2,
            SubjectiveData = exam.SubjectiveData,
            ObjectiveData = exam.ObjectiveData,
            PositiveData = exam.PositiveData,
            FollowUpPeriod = exam.FollowUpPeriod,
            FollowUpData = exam.FollowUpData
        };

        // The file token is the first eight characters of the id in "N" form, which is 32 hex
        // digits without hyphens, so an id starting 0a1b2c3d-... gives "0a1b2c3d".
        var payload = new ReportRenderPayload()
            .WithFileName("visit_summary_", exam.Id.ToString("N")[..8])
            .AddSingle("Branding", branding)
            .AddSingle("Visit", visitRow)
            .Add("Diagnoses", exam.Diagnoses)
            .Add("Prescriptions", exam.Prescriptions)
            .Add("Investigations", exam.Investigations)
            .Add("DentalProcedures", exam.DentalProcedures);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
