/*
 * Lowercase string identifiers for the HTML and PDF output formats.
 */
namespace ValmeRex.Reporting;

public static class ReportFormats
{
    public const string Html = "html";
    public const string Pdf = "pdf";
}
