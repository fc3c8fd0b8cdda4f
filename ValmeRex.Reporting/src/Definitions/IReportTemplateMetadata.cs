/*
 * Declares three read-only strings that identify a report template and its resource.
 */
namespace ValmeRex.Reporting.Definitions;

public interface IReportTemplateMetadata
{
    string ReportType { get; }
    string SystemTemplateName { get; }
    string TemplateResourceName { get; }
}
