/*
 * Turns a report key plus an entity id or a parameter map into an exported file or a set of page
 * images. Both entry points look up a definition in a case-insensitive map, have it build a
 * payload, and pass that to BuildPreparedReportAsync. That helper loads the default template for
 * the key, localizes it, registers the payload's data sources and prepares the report. Its caller
 * owns the prepared report and disposes it after exporting through ReportEngineExporter. Each
 * failure comes back as a failed OperationResult carrying the first error or a fallback message.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using FastReport;
using FastReport.Export.Html;
using FastReport.Export.PdfSimple;
using ValmeRex.Data.DbContext;
using ValmeRex.Reporting.Definitions;
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Reporting.Internal;
using ValmeRex.Reporting.Localization;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Reporting.Implementations;

/// <summary>
/// Generic render pipeline: looks up an IReportDefinition by key, fetches its data, applies
/// the default FRX template, registers the data sources, and exports the result.
/// Adding a new report = implementing IReportDefinition, no changes here.
/// </summary>
public class ReportRenderService : IReportRenderService
{
    /// <summary>
    /// Keyed by ReportType ignoring case, so "invoice" and "Invoice" find the same definition.
    /// </summary>
    private readonly IReadOnlyDictionary<string, IReportDefinition> _definitions;
    private readonly IReadOnlyDictionary<string, IParametricReportDefinition> _parametricDefinitions;
    private readonly IReportTemplateService _templateService;
    /// <summary>
    /// Optional; when absent, no profile is read and CurrencyFormat receives a null currency code.
    /// </summary>
    private readonly ValmeRexProfileService? _clinicProfileService;

    public ReportRenderService(
        IEnumerable<IReportDefinition> definitions,
        IEnumerable<IParametricReportDefinition> parametricDefinitions,
        IReportTemplateService templateService,
        ValmeRexProfileService? clinicProfileService = null)
    {
        // Assigning by indexer instead of Add means a later definition with the same ReportType,
        // in any casing, replaces an earlier one rather than throwing.
        var map = new Dictionary<string, IReportDefinition>(StringComparer.OrdinalIgnoreCase);
        foreach (var definition in definitions)
            map[definition.ReportType] = definition;
        _definitions = map;

        var parametric = new Dictionary<string, IParametricReportDefinition>(StringComparer.OrdinalIgnoreCase);
        foreach (var definition in parametricDefinitions)
            parametric[definition.ReportType] = definition;
        _parametricDefinitions = parametric;

        _templateService = templateService;
        _clinicProfileService = clinicProfileService;
    }

    public async Task<OperationResult<ExportResultDto>> RenderAsync(
        string reportType,
        Guid entityId,
        string format = "pdf",
        CancellationToken cancellationToken = default)
    {
        // Only plain definitions are searched here; a key registered only as parametric is
        // reported as unknown.
        if (!_definitions.TryGetValue(reportType, out var definition))
            return OperationResult<ExportResultDto>.Failure($"Unknown report type: {reportType}");

        var payloadResult = await definition.BuildAsync(entityId, cancellationToken);
        return await RenderPayloadAsync(reportType, payloadResult, format, cancellationToken);
    }

    public async Task<OperationResult<ExportResultDto>> RenderParametricAsync(
        string reportType,
        IReadOnlyDictionary<string, string?> parameters,
        string format = "pdf",
        CancellationToken cancellationToken = default)
    {
        if (!_parametricDefinitions.TryGetValue(reportType, out var definition))
            return OperationResult<ExportResultDto>.Failure($"Unknown report type: {reportType}");

        var payloadResult = await definition.BuildAsync(parameters, cancellationToken);
        return await RenderPayloadAsync(reportType, payloadResult, format, cancellationToken);
    }

    private async Task<OperationResult<ExportResultDto>> RenderPayloadAsync(
        string reportType,
        OperationResult<ReportRenderPayload> payloadResult,
        string format,
        CancellationToken cancellationToken)
    {
        // Any casing of "html" selects HTML localization; every other format, including unknown
        // ones, is prepared as non-HTML output.
        var preparedResult = await BuildPreparedReportAsync(reportType, payloadResult, forHtml: format.Equals("html", StringComparison.OrdinalIgnoreCase), cancellationToken);
        if (!preparedResult.Valid || preparedResult.Response is null)
            return OperationResult<ExportResultDto>.Failure(preparedResult.Errors.FirstOrDefault() ?? "Failed to prepare report.");

        // Disposes the report on every path out of this method, including when the export throws.
        using var report = preparedResult.Response.Report;

        try
        {
            var export = ReportEngineExporter.Export(report, preparedResult.Response.FileName, format);
            return OperationResult<ExportResultDto>.Success(export);
        }
        catch (Exception ex)
        {
            // Export exceptions become a failed result naming the report type and the exception
            // message.
            return OperationResult<ExportResultDto>.Failure($"Failed to render {reportType} report: {ex.Message}");
        }
    }

    /// <summary>
    /// Renders a prepared report as one image per page for printing. It reuses the same
    /// definition + FRX + ReportLocalizer pipeline as the export paths.
    /// </summary>
    public async Task<OperationResult<ReportPageImagesDto>> RenderPageImagesAsync(
        string reportType,
        Guid entityId,
        int dpi = 300,
        CancellationToken cancellationToken = default)
    {
        if (!_definitions.TryGetValue(reportType, out var definition))
            return OperationResult<ReportPageImagesDto>.Failure($"Unknown report type: {reportType}");

        var payloadResult = await definition.BuildAsync(entityId, cancellationToken);
        // Always prepared with forHtml false because the output is page images; only entity-id
        // definitions can be printed this way.
        var preparedResult = await BuildPreparedReportAsync(reportType, payloadResult, forHtml: false, cancellationToken);
        if (!preparedResult.Valid || preparedResult.Response is null)
            return OperationResult<ReportPageImagesDto>.Failure(preparedResult.Errors.FirstOrDefault() ?? "Failed to prepare report.");

        using var report = preparedResult.Response.Report;

        try
        {
            // dpi is passed through unchecked; 300 is used when the caller gives none.
            var pageImages = ReportEngineExporter.ExportPageImages(report, dpi);
            return OperationResult<ReportPageImagesDto>.Success(new ReportPageImagesDto
            {
                PageImages = pageImages,
                FileNamePrefix = preparedResult.Response.FileName
            });
        }
        catch (Exception ex)
        {
            return OperationResult<ReportPageImagesDto>.Failure($"Failed to render {reportType} report for printing: {ex.Message}");
        }
    }

    private async Task<OperationResult<PreparedReport>> BuildPreparedReportAsync(
        string reportType,
        OperationResult<ReportRenderPayload> payloadResult,
        bool forHtml,
        CancellationToken cancellationToken)
    {
        // The payload is checked first, so a failed data build returns its own error and the
        // template lookup is skipped.
        if (!payloadResult.Valid || payloadResult.Response is null)
            return OperationResult<PreparedReport>.Failure(payloadResult.Errors.FirstOrDefault() ?? "Failed to build report data.");

        var templateResult = await _templateService.GetDefaultByTypeAsync(reportType, cancellationToken);
        if (!templateResult.Valid || templateResult.Response is null)
            return OperationResult<PreparedReport>.Failure(templateResult.Errors.FirstOrDefault() ?? "Template not found.");

        // Null when there is no profile service or the current profile is null; either way the
        // null is passed on to CurrencyFormat.
        var currencyCode = _clinicProfileService is not null
            ? (await _clinicProfileService.GetCurrentProfileAsync(cancellationToken))?.CurrencyCode
            : null;

        // Declared outside the try so the catch can dispose a report that was created but then
        // failed to load, localize or prepare.
        FastReport.Report? report = null;
        try
        {
            var payload = payloadResult.Response;
            report = new FastReport.Report();
            report.LoadFromString(templateResult.Response.FrxContent);
            // Applied to the loaded template before any data is registered, with the UI culture
            // for text and the current culture plus the clinic currency for money formatting.
            ReportLocalizer.Apply(
                report,
                CultureInfo.CurrentUICulture,
                ClinicCurrencies.CurrencyFormat(currencyCode, CultureInfo.CurrentCulture),
                forHtml: forHtml);
            // Runs on the payload's data sources before they are registered with the report.
            ReportLocalizer.TranslateValues(payload.DataSources, CultureInfo.CurrentUICulture);

            // Each source is registered under its own Name, the name the template uses to reach
            // that data.
            foreach (var source in payload.DataSources)
                report.RegisterData(source.Data, source.Name);

            report.Prepare();

            var fileName = ReportEngineExporter.BuildSafeFileName(
                payload.FileNamePrefix,
                payload.FileNameIdentifier);
            // On success, ownership of the report passes to the caller, which must dispose it.
            return OperationResult<PreparedReport>.Success(new PreparedReport(report, fileName));
        }
        catch (Exception ex)
        {
            // Only the failure path disposes here; the success path hands the live report out.
            report?.Dispose();

            return OperationResult<PreparedReport>.Failure($"Failed to prepare {reportType} report: {ex.Message}");
        }
    }

    /// <summary>
    /// Pairs the prepared report with the file name built from the payload's prefix and identifier.
    /// </summary>
    private sealed record PreparedReport(FastReport.Report Report, string FileName);

    // Convenience methods for the built-in report types.

    public Task<OperationResult<ExportResultDto>> RenderPrescriptionAsync(Guid examinationId, string format = "pdf", CancellationToken cancellationToken = default)
        => RenderAsync("Prescription", examinationId, format, cancellationToken);

    /// <summary>
    /// A fixed key that resolves only if some definition registers ReportType "Invoice" in any
    /// casing.
    /// </summary>
    public Task<OperationResult<ExportResultDto>> RenderInvoiceAsync(Guid invoiceId, string format = "pdf", CancellationToken cancellationToken = default)
        => RenderAsync("Invoice", invoiceId, format, cancellationToken);
}
