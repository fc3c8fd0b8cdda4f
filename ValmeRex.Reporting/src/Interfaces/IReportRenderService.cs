/*
 * Declares asynchronous rendering calls that each return an OperationResult wrapping either an
 * export or page images. Export calls take a format string that defaults to "pdf", and the
 * page-image call takes a dpi that defaults to 300.
 */
using ValmeRex.Reporting.DTOs;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Reporting.Interfaces;

public interface IReportRenderService
{
    Task<OperationResult<ExportResultDto>> RenderAsync(
        string reportType,
        Guid entityId,
        string format = "pdf",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Selects the data by a read-only map of named string values instead of one entity id.
    /// </summary>
    Task<OperationResult<ExportResultDto>> RenderParametricAsync(
        string reportType,
        IReadOnlyDictionary<string, string> parameters,
        string format = "pdf",
        CancellationToken cancellationToken = default);

    Task<OperationResult<ExportResultDto>> RenderPrescriptionAsync(
        Guid examinationId,
        string format = "pdf",
        CancellationToken cancellationToken = default);

    Task<OperationResult<ExportResultDto>> RenderInvoiceAsync(
        Guid invoiceId,
        string format = "pdf",
        CancellationToken cancellationToken = default);

    Task<OperationResult<ReportPageImagesDto>> RenderPageImagesAsync(
        string reportType,
        Guid entityId,
        int dpi = 300,
        CancellationToken cancellationToken = default);
}
