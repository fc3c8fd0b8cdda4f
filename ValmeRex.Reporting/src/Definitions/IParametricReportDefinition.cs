using ValmeRex.Services;

namespace ValmeRex.Reporting.Definitions;

/// <summary>Report that builds from filter parameters (not a single entity id).</summary>
public interface IParametricReportDefinition : IReportTemplateMetadata
{
    /// <summary>
    /// Parameters arrive as strings, and each definition parses its own keys.
    /// </summary>
    Task<OperationResult<ReportRenderPayload>> BuildAsync(
        IReadOnlyDictionary<string, string> parameters,
        CancellationToken cancellationToken = default);
}
