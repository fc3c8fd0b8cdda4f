/*
 * Builds the lab result payload for LabResult.frx from the same lab order lookup the requisition
 * report uses. It fails with a fixed message when the order is null. It reuses
 * LabRequisitionReportDefinition.BuildRow for the LabOrder header and binds the order's Results
 * under the name Results.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class LabResultReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly ILabService _labService;
    private readonly IReportBrandingService _brandingService;

    public LabResultReportDefinition(ILabService labService, IReportBrandingService brandingService)
    {
        _labService = labService;
        _brandingService = brandingService;
    }

    public string ReportType => "LabResult";
    public string SystemTemplateName => "System Lab Result Report";
    public string TemplateResourceName => "LabResult.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var order = await _labService.GetOrderAsync(entityId);
        if (order == null)
            return Services.OperationResult<ReportRenderPayload>.Failure("Lab order not found.");

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        // Sharing BuildRow keeps this header identical to the requisition's, so a change to that
        // method changes both reports.
        var orderRow = LabRequisitionReportDefinition.BuildRow(order);

        // Only the file name prefix and the name of the Results source differ from the requisition
        // payload.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("lab_result_", order.OrderNumber)
            .AddSingle("Branding", branding)
            .AddSingle("LabOrder", orderRow)
            .Add("Results", order.Results));
    }
}
