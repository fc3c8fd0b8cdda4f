/*
 * Turns one medication statement, looked up by id, into a render payload for the
 * MedicationStatement.frx template. BuildAsync fetches the statement first and returns the
 * service's error without loading branding when the lookup fails. Otherwise it loads branding,
 * copies the statement into one flat render row, and registers both as single-row entries named
 * Branding and Statement. The output file name comes from a fixed prefix plus the statement id.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class MedicationStatementReportDefinition : IReportDefinition
{
    private readonly IMedicationStatementService _statementService;
    private readonly IReportBrandingService _brandingService;

    public MedicationStatementReportDefinition(
        IMedicationStatementService statementService,
        IReportBrandingService brandingService)
    {
        _statementService = statementService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.MedicationStatement;

    public string SystemTemplateName => "System Medication Statement";

    public string TemplateResourceName => "MedicationStatement.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var statementResult = await _statementService.GetStatementByIdAsync(entityId, cancellationToken);
        // An invalid result and a valid result with no response both count as not found, so the
        // copy below never reads a null statement.
        if (!statementResult.Valid || statementResult.Response == null)
        {
            return OperationResult<ReportRenderPayload>.Failure(statementResult.GetErrorMessage());
        }

        var statement = statementResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // Status is turned into text with ToString here, while the other fields are copied as they
        // are.
        var renderRow = new MedicationStatementRenderRow
        {
            MedicationName = statement.MedicationName,
            PatientName = statement.PatientName,
            RecordedByName = statement.RecordedByName,
            StatusName = statement.Status.ToString(),
            Dosage = statement.Dosage,
            Frequency = statement.Frequency,
            Route = statement.Route,
            EffectiveStart = statement.EffectiveStart,
            EffectiveEnd = statement.EffectiveEnd,
            DateAsserted = statement.DateAsserted,
            InformationSource = statement.InformationSource,
            ReasonForUse = statement.ReasonForUse,
            Notes = statement.Notes
        };

        // The id in its default hyphenated form is the file token, and Branding and Statement are
        // the keys the two rows are registered under.
        var payload = new ReportRenderPayload()
            .WithFileName("medication_statement_", statement.Id.ToString())
            .AddSingle("Branding", branding)
            .AddSingle("Statement", renderRow);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
