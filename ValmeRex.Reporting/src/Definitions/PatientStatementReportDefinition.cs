/*
 * Produces the payload for a patient billing statement identified by id. The statement service
 * result is checked first. On failure the first reported error is returned, or a fixed not-found
 * message when the error list is empty. On success branding is loaded, and the statement's totals,
 * period and status are copied into one render row. That row is registered beside branding, with
 * the statement number as the file token.
 */
using System.Linq;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class PatientStatementReportDefinition : IReportDefinition
{
    private readonly IPatientStatementService _statementService;
    private readonly IReportBrandingService _brandingService;

    public PatientStatementReportDefinition(
        IPatientStatementService statementService,
        IReportBrandingService brandingService)
    {
        _statementService = statementService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.PatientStatement;

    public string SystemTemplateName => "System Patient Statement";

    public string TemplateResourceName => "PatientStatement.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var result = await _statementService.GetByIdAsync(entityId, cancellationToken);
        // A valid result without a response is treated the same as an invalid one.
        if (!result.Valid || result.Response == null)
        {
            return OperationResult<ReportRenderPayload>.Failure(result.Errors.FirstOrDefault() ?? "Patient statement not found.");
        }

        var statement = result.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var statementRow = new PatientStatementRenderRow
        {
            StatementNumber = statement.StatementNumber,
            PatientName = statement.PatientName,
            StatementDate = statement.StatementDate,
            PeriodStart = statement.PeriodStart,
            PeriodEnd = statement.PeriodEnd,
            TotalCharges = statement.TotalCharges,
            TotalPayments = statement.TotalPayments,
            BalanceDue = statement.BalanceDue,
            StatusName = statement.StatusName
        };

        // StatementNumber is used as given; unlike the prior authorization report, there is no
        // fallback to the id when it is blank.
        var payload = new ReportRenderPayload()
            .WithFileName("statement_", statement.StatementNumber)
            .AddSingle("Branding", branding)
            .AddSingle("Statement", statementRow);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
