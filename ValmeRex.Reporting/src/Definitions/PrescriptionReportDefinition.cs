/*
 * Builds the prescription printout for one record fetched from the report service by id. After a
 * null check it loads branding and fills gaps in it from the clinic details carried by the
 * prescription data, so the header still gets a name, address and phone when branding lacks them.
 * Patient, examination and vital-sign fields go into one render row. The medication and dental
 * procedure collections are passed through unchanged.
 */
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class PrescriptionReportDefinition : IReportDefinition
{
    private readonly IReportService _reportService;
    private readonly IReportBrandingService _brandingService;

    public PrescriptionReportDefinition(
        IReportService reportService,
        IReportBrandingService brandingService)
    {
        _reportService = reportService;
        _brandingService = brandingService;
    }

    public string ReportType => ValmeRex.Reporting.ReportTypes.Prescription;

    public string SystemTemplateName => "System Prescription";

    public string TemplateResourceName => "Prescription.frx";

    public async Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var prescription = await _reportService.GetPrescriptionReportAsync(entityId, cancellationToken);
        if (prescription == null)
        {
            return OperationResult<ReportRenderPayload>.Failure("Prescription report data not found.");
        }

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);
        // The clinic name counts as missing when null, empty or whitespace, but address and phone
        // are replaced only when null, so an empty address from branding is kept. The branding
        // object itself is modified, not copied.
        if (string.IsNullOrWhiteSpace(branding.ClinicName))
        {
            branding.ClinicName = prescription.ClinicName;
        }
        if (branding.ClinicAddress == null)
        {
            branding.ClinicAddress = prescription.ClinicAddress;
        }
        if (branding.ClinicPhone == null)
        {
            branding.ClinicPhone = prescription.ClinicPhone;
        }

        // Diagnoses are joined with ", " into one text field; follow-up days and follow-up date
        // are both copied, with neither derived from the other here.
        var renderRow = new PrescriptionRenderRow
        {
            PatientName = prescription.PatientName,
            PatientCode = prescription.PatientCode,
            PatientAge = prescription.PatientAge,
            PatientGender = prescription.PatientGender,
            ExaminationDate = prescription.ExaminationDate,
            DoctorName = prescription.DoctorName,
            DiagnosesText = string.Join(", ", prescription.Diagnoses),
            Symptoms = prescription.Symptoms,
            Temperature = prescription.Temperature,
            Weight = prescription.Weight,
            BloodPressureHigh = prescription.BloodPressureHigh,
            BloodPressureLow = prescription.BloodPressureLow,
            FollowUpDays = prescription.FollowUpDays,
            FollowUpDate = prescription.FollowUpDate
        };

        // The patient code, not the looked-up id, is the file token.
        var payload = new ReportRenderPayload()
            .WithFileName("prescription_", prescription.PatientCode)
            .AddSingle("Branding", branding)
            .AddSingle("Prescription", renderRow)
            .Add("Medications", prescription.Prescriptions)
            .Add("DentalProcedures", prescription.DentalProcedures);

        return OperationResult<ReportRenderPayload>.Success(payload);
    }
}
