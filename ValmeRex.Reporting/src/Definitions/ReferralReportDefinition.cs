/*
 * Turns one referral, fetched by id from the referral service, into a referral letter payload. The
 * service hands back the referral itself, so null is the only failure check and the message is
 * fixed. On success branding is loaded. Every referral field, including direction, external doctor
 * and clinic, priority, status and appointment date, goes into one row registered as Referral. The
 * referral number is the file token.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class ReferralReportDefinition : IReportDefinition
{
    private readonly IReferralService _referralService;
    private readonly IReportBrandingService _brandingService;

    public ReferralReportDefinition(
        IReferralService referralService,
        IReportBrandingService brandingService)
    {
        _referralService = referralService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.Referral;

    public string SystemTemplateName => "System Referral Letter";

    public string TemplateResourceName => "Referral.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var referral = await _referralService.GetReferralByIdAsync(entityId);
        if (referral == null)
        {
            return OperationResult<ReportRenderPayload>.Failure("Referral not found.");
        }

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // Fields are copied one to one, with no formatting or defaulting applied to optional ones
        // such as ExpiryDate or AppointmentDate.
        var renderRow = new ReferralRenderRow
        {
            ReferralNumber = referral.ReferralNumber,
            PatientName = referral.PatientName,
            PatientPhone = referral.PatientPhone,
            ReferringDoctorName = referral.ReferringDoctorName,
            Direction = referral.Direction,
            ExternalDoctorName = referral.ExternalDoctorName,
            ExternalClinicName = referral.ExternalClinicName,
            ExternalContact = referral.ExternalContact,
            Specialty = referral.Specialty,
            ReferralDate = referral.ReferralDate,
            ExpiryDate = referral.ExpiryDate,
            Reason = referral.Reason,
            ClinicalNotes = referral.ClinicalNotes,
            Diagnosis = referral.Diagnosis,
            Priority = referral.Priority,
            Status = referral.Status,
            AppointmentDate = referral.AppointmentDate
        };

        // ReferralNumber is used as the file token without a blank check, unlike the prior
        // authorization report.
        var payload = new ReportRenderPayload()
            .WithFileName("referral_", referral.ReferralNumber)
            .AddSingle("Branding", branding)
            .AddSingle("Referral", renderRow);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
