/*
 * Maps one insurance claim into the payload for InsuranceClaim.frx, with Branding and Claim as
 * one-row sources and no detail list. BuildAsync looks the claim up by id and returns a fixed
 * not-found failure when the lookup yields null. Otherwise it copies the claim's amounts, dates,
 * codes and status into a flat row. The claim number becomes the file name identifier.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class InsuranceClaimReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly IInsuranceService _insuranceService;
    private readonly IReportBrandingService _brandingService;

    public InsuranceClaimReportDefinition(IInsuranceService insuranceService, IReportBrandingService brandingService)
    {
        _insuranceService = insuranceService;
        _brandingService = brandingService;
    }

    public string ReportType => "InsuranceClaim";
    public string SystemTemplateName => "System Insurance Claim";
    public string TemplateResourceName => "InsuranceClaim.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        // This lookup takes no cancellation token and returns either the claim or null, and null
        // is the only failure checked. Only the branding call below receives the token.
        var claim = await _insuranceService.GetClaimByIdAsync(entityId);
        if (claim == null)
            return Services.OperationResult<ReportRenderPayload>.Failure("Insurance claim not found.");

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // All amounts and dates are copied as stored. Nothing is totalled or recomputed, so the
        // row shows exactly what the claim record holds.
        var row = new InsuranceClaimRenderRow
        {
            ClaimNumber = claim.ClaimNumber,
            PatientName = claim.PatientName,
            InsuranceProviderName = claim.InsuranceProviderName,
            PolicyNumber = claim.PolicyNumber,
            InvoiceNumber = claim.InvoiceNumber,
            ServiceDate = claim.ServiceDate,
            SubmissionDate = claim.SubmissionDate,
            ClaimedAmount = claim.ClaimedAmount,
            ApprovedAmount = claim.ApprovedAmount,
            PaidAmount = claim.PaidAmount,
            PatientResponsibility = claim.PatientResponsibility,
            Status = claim.Status,
            DenialReason = claim.DenialReason,
            ProcessedDate = claim.ProcessedDate,
            PaymentDate = claim.PaymentDate,
            ServiceDescription = claim.ServiceDescription,
            DiagnosisCodes = claim.DiagnosisCodes,
            ProcedureCodes = claim.ProcedureCodes,
            Notes = claim.Notes
        };

        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("insurance_claim_", claim.ClaimNumber)
            .AddSingle("Branding", branding)
            .AddSingle("Claim", row));
    }
}
