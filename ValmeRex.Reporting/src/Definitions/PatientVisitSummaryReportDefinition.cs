/*
 * Assembles a patient's visit history report from the report service's summary for one patient id.
 * The service returns the summary directly, and a null value is the only not-found signal. List
 * fields are flattened into comma-separated text so each visit fits a single row. The result is
 * one summary row for the patient plus a Visits collection with one row per visit, in service
 * order. The patient code is the file token.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class PatientVisitSummaryReportDefinition : IReportDefinition
{
    private readonly IReportService _reportService;
    private readonly IReportBrandingService _brandingService;

    public PatientVisitSummaryReportDefinition(
        IReportService reportService,
        IReportBrandingService brandingService)
    {
        _reportService = reportService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.PatientVisitSummary;

    public string SystemTemplateName => "System Patient Visit Summary";

    public string TemplateResourceName => "PatientVisitSummary.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var summary = await _reportService.GetPatientVisitSummaryAsync(entityId, cancellationToken);
        // Null means no summary, and the message is fixed because no error detail comes back with
        // it.
        if (summary == null)
        {
            return OperationResult<ReportRenderPayload>.Failure("Patient visit summary not found.");
        }

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);
        // Chronic conditions are joined with ", ", so ["Asthma", "Diabetes"] becomes "Asthma,
        // Diabetes" and an empty list becomes an empty string.
        var summaryRow = new PatientVisitSummaryRenderRow
        {
            PatientName = summary.PatientName,
            PatientCode = summary.PatientCode,
            PatientAge = summary.PatientAge,
            PatientGender = summary.PatientGender,
            ChronicConditionsText = string.Join(", ", summary.ChronicConditions)
        };

        // The diagnoses and medications of each visit are joined the same way; notes are copied
        // unchanged.
        var visits = new List<VisitHistoryRow>();
        foreach (var v in summary.Visits)
        {
            visits.Add(new VisitHistoryRow
            {
                Date = v.Date,
                DiagnosesText = string.Join(", ", v.Diagnoses),
                MedicationsText = string.Join(", ", v.Medications),
                Notes = v.Notes
            });
        }

        var payload = new ReportRenderPayload()
            .WithFileName("visit_history_", summary.PatientCode)
            .AddSingle("Branding", branding)
            .AddSingle("Summary", summaryRow)
            .Add("Visits", visits);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
