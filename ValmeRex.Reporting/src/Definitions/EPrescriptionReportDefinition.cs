/*
 * Converts one e-prescription into the payload for EPrescription.frx: a header row plus a list of
 * medication item rows. BuildAsync loads the prescription, returns the service's error when the
 * result is invalid or empty, and fetches branding. Item rows come from the Items collection when
 * it has entries. Otherwise they come from the medication fields on the prescription itself, so
 * multi-item and single-medication records produce the same Items shape.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class EPrescriptionReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly IEPrescriptionService _ePrescriptionService;
    private readonly IReportBrandingService _brandingService;

    public EPrescriptionReportDefinition(IEPrescriptionService ePrescriptionService, IReportBrandingService brandingService)
    {
        _ePrescriptionService = ePrescriptionService;
        _brandingService = brandingService;
    }

    public string ReportType => "EPrescription";
    public string SystemTemplateName => "System E-Prescription";
    public string TemplateResourceName => "EPrescription.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var prescriptionResult = await _ePrescriptionService.GetByIdAsync(entityId, cancellationToken);
        if (!prescriptionResult.Valid || prescriptionResult.Response == null)
            return Services.OperationResult<ReportRenderPayload>.Failure(prescriptionResult.GetErrorMessage());

        var prescription = prescriptionResult.Response;
        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var row = new EPrescriptionRenderRow
        {
            PrescriptionNumber = prescription.PrescriptionNumber,
            PatientName = prescription.PatientName,
            PrescribedByName = prescription.PrescribedByName,
            StatusName = prescription.StatusName,
            PrescribedDate = prescription.PrescribedDate,
            SentDate = prescription.SentDate,
            PharmacyName = prescription.PharmacyName,
            PharmacyPhone = prescription.PharmacyPhone,
            IsControlledSubstance = prescription.IsControlledSubstance,
            Notes = prescription.Notes
        };

        var items = new List<EPrescriptionItemRow>();
        // The property pattern rejects both a null and an empty Items collection, so an empty list
        // falls through to the single-medication branch.
        if (prescription.Items is { Count: > 0 })
        {
            foreach (var item in prescription.Items)
            {
                // A null medication name becomes an empty string and null refills become zero. The
                // other item fields are copied unchanged.
                items.Add(new EPrescriptionItemRow
                {
                    MedicationName = item.MedicationName ?? string.Empty,
                    Dosage = item.Dosage,
                    Frequency = item.Frequency,
                    DurationDays = item.DurationDays,
                    Quantity = item.Quantity,
                    Refills = item.Refills ?? 0,
                    Instructions = item.Instructions
                });
            }
        }
        else if (!string.IsNullOrWhiteSpace(prescription.MedicationName))
        {
            // Reached only when there are no item entries and MedicationName is not blank. A blank
            // name leaves Items empty, so the prescription gets no item rows at all. In this
            // branch, missing dosage and frequency become empty strings, and missing duration and
            // quantity become zero.
            items.Add(new EPrescriptionItemRow
            {
                MedicationName = prescription.MedicationName,
                Dosage = prescription.Dosage ?? string.Empty,
                Frequency = prescription.Frequency ?? string.Empty,
                DurationDays = prescription.Duration ?? 0,
                Quantity = prescription.Quantity ?? 0,
                Refills = prescription.Refills,
                Instructions = prescription.Instructions
            });
        }

        // The prescription number, not the id, becomes the file name identifier.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("eprescription_", prescription.PrescriptionNumber)
            .AddSingle("Branding", branding)
            .AddSingle("Prescription", row)
            .Add("Items", items));
    }
}
