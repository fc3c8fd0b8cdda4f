/*
 * Builds the render payload for a single consent record used by the ConsentForm.frx template.
 * BuildAsync fetches the consent and returns the service's error if the result is invalid or
 * empty. It then loads branding and flattens the consent into one row, bound with Branding as two
 * one-row sources. The stored signature is a data URL string, and DecodeDataUrl turns it into raw
 * image bytes before it goes into the row.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class ConsentFormReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly IConsentService _consentService;
    private readonly IReportBrandingService _brandingService;

    public ConsentFormReportDefinition(IConsentService consentService, IReportBrandingService brandingService)
    {
        _consentService = consentService;
        _brandingService = brandingService;
    }

    public string ReportType => "ConsentForm";
    public string SystemTemplateName => "System Consent Form";
    public string TemplateResourceName => "ConsentForm.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var consentResult = await _consentService.GetConsentByIdAsync(entityId, cancellationToken);
        if (!consentResult.Valid || consentResult.Response == null)
            return Services.OperationResult<ReportRenderPayload>.Failure(consentResult.GetErrorMessage());

        var consent = consentResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // GrantedText is derived from IsGranted: true gives "GRANTED" and false gives "DECLINED".
        // SignatureImage is null whenever the signature cannot be decoded, and the row is built
        // either way.
        var row = new ConsentFormRenderRow
        {
            TypeName = consent.Type,
            PatientName = consent.PatientName,
            ConsentText = consent.ConsentText,
            IsGranted = consent.IsGranted,
            GrantedText = consent.IsGranted ? "GRANTED" : "DECLINED",
            ConsentDate = consent.ConsentDate,
            SignedByName = consent.SignedByName,
            SignerRelationship = consent.SignerRelationship,
            WitnessName = consent.WitnessName,
            ObtainedByName = consent.ObtainedByName,
            ExpiryDate = consent.ExpiryDate,
            IsRevoked = consent.IsRevoked,
            Notes = consent.Notes,
            SignatureImage = DecodeDataUrl(consent.SignatureData)
        };

        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("consent_", consent.Id.ToString())
            .AddSingle("Branding", branding)
            .AddSingle("Consent", row));
    }

    /// <summary>
    /// Returns the bytes after the ";base64," marker, or null when the input is null, has no
    /// marker, or the rest is not valid Base64. For "data:image/png;base64,AAAA" the marker is at
    /// index 14, decoding starts at 14 + 8 = 22, and "AAAA" gives three zero bytes.
    /// </summary>
    private static byte[]? DecodeDataUrl(string? dataUrl)
    {
        var comma = dataUrl?.IndexOf(";base64,", StringComparison.Ordinal) ?? -1;
        if (comma < 0) return null;
        try { return Convert.FromBase64String(dataUrl!.Substring(comma + ";base64,".Length)); }
        catch (FormatException) { return null; }
    }
}
