/*
 * Produces the lab requisition payload for LabRequisition.frx from a lab order id. BuildAsync
 * fetches the order and fails with a fixed message when it is null. Otherwise it binds branding, a
 * one-row LabOrder header, and the order's Results under the name Tests. The header mapping is in
 * the internal static BuildRow, which the lab result definition also calls, so both reports share
 * one header shape.
 */
using Microsoft.Extensions.DependencyInjection;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Definitions;

internal sealed class LabRequisitionReportDefinition : IReportDefinition, IReportTemplateMetadata
{
    private readonly ILabService _labService;
    private readonly IReportBrandingService _brandingService;

    public LabRequisitionReportDefinition(ILabService labService, IReportBrandingService brandingService)
    {
        _labService = labService;
        _brandingService = brandingService;
    }

    public string ReportType => "LabRequisition";
    public string SystemTemplateName => "System Lab Requisition";
    public string TemplateResourceName => "LabRequisition.frx";

    public async Task<Services.OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var order = await _labService.GetOrderAsync(entityId);
        if (order == null)
            return Services.OperationResult<ReportRenderPayload>.Failure("Lab order not found.");

        var branding = await _brandingService.GetBrandingAsync(cancellationToken);

        var orderRow = BuildRow(order);

        // The order's Results collection is bound here under the name Tests, not Results.
        return Services.OperationResult<ReportRenderPayload>.Success(new ReportRenderPayload()
            .WithFileName("lab_requisition_", order.OrderNumber)
            .AddSingle("Branding", branding)
            .AddSingle("LabOrder", orderRow)
            .Add("Tests", order.Results));
    }

    /// <summary>
    /// A plain field copy from the order DTO. TotalTests and CompletedTests are taken as the order
    /// reports them, not recounted from Results. Any change here affects both lab reports.
    /// </summary>
    internal static LabOrderRenderRow BuildRow(LabOrderDto order) => new()
    {
        OrderNumber = order.OrderNumber,
        PatientName = order.PatientName,
        PatientCode = order.PatientCode,
        OrderedByName = order.OrderedByName,
        OrderDate = order.OrderDate,
        Priority = order.Priority,
        Status = order.Status,
        ClinicalNotes = order.ClinicalNotes,
        CollectionDate = order.CollectionDate,
        ResultDate = order.ResultDate,
        ExternalLabReference = order.ExternalLabReference,
        TotalTests = order.TotalTests,
        CompletedTests = order.CompletedTests
    };
}
