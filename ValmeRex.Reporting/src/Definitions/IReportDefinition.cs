using ValmeRex.Services;

namespace ValmeRex.Reporting.Definitions;

/// <summary>Pluggable report type: data supplier, default template metadata, and render payload for default .frx.</summary>
public interface IReportDefinition : IReportTemplateMetadata
{
    /// <summary>
    /// entityId names the record to print. A missing record comes back as a failure result.
    /// </summary>
    Task<OperationResult<ReportRenderPayload>> BuildAsync(Guid entityId, CancellationToken cancellationToken = default);
}
