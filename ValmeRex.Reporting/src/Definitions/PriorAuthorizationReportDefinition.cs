/*
 * Renders a prior authorization, fetched by id from the authorization service, into a payload with
 * branding and one authorization row. A failure from the service, or a valid result with no
 * response, returns the service's own error message. Dates, approved and used units and any denial
 * reason are copied as they are, and nothing is computed from them here.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class PriorAuthorizationReportDefinition : IReportDefinition
{
    private readonly IPriorAuthorizationService _authService;
    private readonly IReportBrandingService _brandingService;

    public PriorAuthorizationReportDefinition(
        IPriorAuthorizationService authService,
        IReportBrandingService brandingService)
    {
        _authService = authService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.PriorAuthorization;

    public string SystemTemplateName => "System Prior Authorization";

    public string TemplateResourceName => "PriorAuthorization.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        // Cancellation is passed through to this lookup and to the branding call.
        var authResult = await _authService.GetByIdAsync(entityId, cancellationToken);
        if (!authResult.Valid || authResult.Response == null)
        {
            return OperationResult<ReportRenderPayload>.Failure(authResult.GetErrorMessage());
        }

        var auth = authResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var renderRow = new PriorAuthorizationRenderRow
        {
            AuthorizationNumber = auth.AuthorizationNumber,
            PatientName = auth.PatientName,
            ServiceDescription = auth.ServiceDescription,
            ServiceCode = auth.ServiceCode,
            StatusName = auth.StatusName,
            SubmittedDate = auth.SubmittedDate,
            ApprovedDate = auth.ApprovedDate,
            ExpirationDate = auth.ExpirationDate,
            ApprovedUnits = auth.ApprovedUnits,
            UsedUnits = auth.UsedUnits,
            DenialReason = auth.DenialReason
        };

        // A blank authorization number falls back to the id, so an unnumbered authorization still
        // gets a token. A number of "PA-1001" gives that string, while "" or "  " gives the id in
        // its default hyphenated form.
        var fileToken = string.IsNullOrWhiteSpace(auth.AuthorizationNumber) ? auth.Id.ToString() : auth.AuthorizationNumber;
        var payload = new ReportRenderPayload()
            .WithFileName("prior_auth_", fileToken)
            .AddSingle("Branding", branding)
            .AddSingle("Authorization", renderRow);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
