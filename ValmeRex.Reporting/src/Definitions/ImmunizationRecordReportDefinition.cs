/*
 * Builds an immunization card payload for ImmunizationRecord.frx from a patient id, using both the
 * patient service and the vaccination service. The patient lookup is required and stops the build
 * if it fails. The vaccination lookup is optional: if it fails, Doses is simply an empty list. The
 * payload holds Branding and Patient as one-row sources, with Doses bound as the vaccination
 * records themselves.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class ImmunizationRecordReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly IVaccinationService _vaccinationService;
    private readonly IPatientService _patientService;
    private readonly IReportBrandingService _brandingService;

    public ImmunizationRecordReportDefinition(IVaccinationService vaccinationService, IPatientService patientService, IReportBrandingService brandingService)
    {
        _vaccinationService = vaccinationService;
        _patientService = patientService;
        _brandingService = brandingService;
    }

    public string ReportType => "ImmunizationRecord";
    public string SystemTemplateName => "System Immunization Card";
    public string TemplateResourceName => "ImmunizationRecord.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var patientResult = await _patientService.GetPatientByIdAsync(entityId, cancellationToken);
        // The failure message is the first entry of Errors, or a fixed not-found text when Errors
        // is empty.
        if (!patientResult.Valid || patientResult.Response == null)
            return Services.OperationResult<ReportRenderPayload>.Failure(patientResult.Errors.FirstOrDefault() ?? "Patient not found.");

        var recordsResult = await _vaccinationService.GetPatientRecordsAsync(entityId, cancellationToken);
        // ToList materializes the records once. An invalid result or a null Response gives an
        // empty list, so a patient without retrievable vaccinations still gets a card.
        var doses = recordsResult.Valid && recordsResult.Response != null ? recordsResult.Response.ToList() : new List<VaccinationRecordDto>();

        var patient = patientResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var row = new ImmunizationCardRenderRow
        {
            PatientName = patient.Name,
            PatientCode = patient.Code,
            GenderName = patient.GenderName,
            Age = patient.Age,
            BirthDate = patient.BirthDate
        };

        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("immunization_", patient.Code)
            .AddSingle("Branding", branding)
            .AddSingle("Patient", row)
            .Add("Doses", doses));
    }
}
