/*
 * Loads one medical certificate through the certificate service, adds the shared branding, and
 * packs both into a render payload with a single "Branding" item and a single "Certificate" row.
 * BuildAsync stops early when the certificate lookup fails or returns nothing, and only then
 * fetches branding. The class also exposes the report type key and template names as constant
 * strings.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

/// <summary>
/// Builds the medical certificate: one certificate row under the branding header.
/// </summary>
internal sealed class MedicalCertificateReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly ICertificateService _certificateService;
    private readonly IReportBrandingService _brandingService;

    public MedicalCertificateReportDefinition(ICertificateService certificateService, IReportBrandingService brandingService)
    {
        _certificateService = certificateService;
        _brandingService = brandingService;
    }

    public string ReportType => "MedicalCertificate";
    public string SystemTemplateName => "System Medical Certificate";
    public string TemplateResourceName => "MedicalCertificate.frx";

    /// <summary>
    /// entityId is the certificate id; the result is either the lookup failure or a success
    /// wrapping the payload.
    /// </summary>
    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var certResult = await _certificateService.GetCertificateByIdAsync(entityId, cancellationToken);
        // A valid result with a null Response still fails; the fallback text is used when Errors
        // is empty.
        if (!certResult.Valid || certResult.Response == null)
            return Services.OperationResult<ReportRenderPayload>.Failure(certResult.Errors.FirstOrDefault() ?? "Medical certificate not found.");

        var certificate = certResult.Response;
        // Branding is fetched only after the certificate check passes, so a missing certificate
        // costs one service call.
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // NumberOfDays is copied as given, not derived here from StartDate and EndDate, so the
        // printed values come straight from the service.
        var row = new MedicalCertificateRenderRow
        {
            CertificateNumber = certificate.CertificateNumber,
            PatientName = certificate.PatientName,
            IssuedByName = certificate.IssuedByName,
            TypeName = certificate.CertificateTypeName,
            StatusName = certificate.StatusName,
            IssuedDate = certificate.IssueDate,
            StartDate = certificate.StartDate,
            EndDate = certificate.EndDate,
            NumberOfDays = certificate.NumberOfDays,
            Diagnosis = certificate.Diagnosis,
            Recommendations = certificate.Recommendations,
            Content = certificate.Content,
            Notes = certificate.Notes
        };

        // The file name joins the "certificate_" prefix with the certificate number; both objects
        // are added as single items under fixed keys.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("certificate_", certificate.CertificateNumber)
            .AddSingle("Branding", branding)
            .AddSingle("Certificate", row));
    }
}
