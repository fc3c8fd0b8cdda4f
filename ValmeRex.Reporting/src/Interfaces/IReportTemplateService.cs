/*
 * Declares asynchronous management of report templates: reading, updating, deleting and seeding
 * them, plus per-type summaries and restoring factory defaults. Every call except seeding wraps
 * its outcome in an OperationResult, with a value where one is returned.
 */
using ValmeRex.Reporting.DTOs;
using ValmeRex.Services;

namespace ValmeRex.Reporting.Interfaces;

public interface IReportTemplateService
{
    Task<OperationResult<IReadOnlyList<ReportTemplateDto>>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<ReportTemplateDetailDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ReportTemplateDetailDto>> GetDefaultByTypeAsync(string reportType, CancellationToken cancellationToken = default);
    Task<OperationResult<ReportTemplateDetailDto>> UpdateAsync(Guid id, ReportTemplateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> SetDefaultAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task SeedSystemTemplatesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the template id and the FRX content as one string, and yields a string value inside
    /// the result.
    /// </summary>
    Task<OperationResult<string>> SaveFrxAsync(Guid templateId, string frxContent, CancellationToken cancellationToken = default);
    Task<OperationResult<IReadOnlyList<ReportTypeSummaryDto>>> GetReportTypeSummariesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Keyed by report type rather than by id, and yields a template Guid.
    /// </summary>
    Task<OperationResult<Guid>> GetOrCreateEditableTemplateIdAsync(string reportType, CancellationToken cancellationToken = default);
    Task<OperationResult> RestoreFactoryDefaultAsync(string reportType, CancellationToken cancellationToken = default);
}
