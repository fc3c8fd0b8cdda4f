/*
 * Gathers a patient's growth measurements, looked up by id, into the payload for GrowthChart.frx.
 * BuildAsync fails with the service's message if the result is invalid or null. Otherwise it maps
 * each measurement into a row, then adds branding, a one-row Patient summary and the Measurements
 * list. Branding is fetched only after the mapping loop.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class GrowthChartReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly IGrowthChartService _growthChartService;
    private readonly IReportBrandingService _brandingService;

    public GrowthChartReportDefinition(IGrowthChartService growthChartService, IReportBrandingService brandingService)
    {
        _growthChartService = growthChartService;
        _brandingService = brandingService;
    }

    public string ReportType => "GrowthChart";
    public string SystemTemplateName => "System Growth Chart";
    public string TemplateResourceName => "GrowthChart.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var measurementsResult = await _growthChartService.GetPatientMeasurementsAsync(entityId, cancellationToken);
        if (!measurementsResult.Valid || measurementsResult.Response == null)
            return Services.OperationResult<ReportRenderPayload>.Failure(measurementsResult.GetErrorMessage());

        var measurements = new List<GrowthMeasurementRow>();
        string? patientName = null;
        foreach (var m in measurementsResult.Response)
        {
            // The patient name comes from the first measurement that has a non-null name, because
            // ??= leaves later values alone. With no measurements the name stays null.
            patientName ??= m.PatientName;
            measurements.Add(new GrowthMeasurementRow
            {
                MeasurementDate = m.MeasurementDate,
                AgeMonths = m.AgeMonths,
                HeightCm = m.HeightCm,
                WeightKg = m.WeightKg,
                HeadCircumferenceCm = m.HeadCircumferenceCm,
                Bmi = m.Bmi,
                HeightPercentile = m.HeightPercentile,
                WeightPercentile = m.WeightPercentile,
                BmiPercentile = m.BmiPercentile
            });
        }

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // MeasurementCount is the number of mapped rows. An empty measurement list still succeeds,
        // with a count of zero and no Measurements rows.
        var row = new GrowthChartRenderRow
        {
            PatientName = patientName,
            MeasurementCount = measurements.Count
        };

        // The file name uses the requested id itself, since there is no single record number here.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("growth_chart_", entityId.ToString())
            .AddSingle("Branding", branding)
            .AddSingle("Patient", row)
            .Add("Measurements", measurements));
    }
}
