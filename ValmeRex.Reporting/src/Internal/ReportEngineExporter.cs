using FastReport;
using FastReport.Export;
using FastReport.Export.Html;
using FastReport.Export.Image;
using FastReport.Export.PdfSimple;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Writes a prepared report in one of the <see cref="ReportFormats"/>, or as page images for
/// printing, and builds the file names.
/// </summary>
internal static class ReportEngineExporter
{
    /// <summary>
    /// Format keys ignore case. An unknown format throws NotSupportedException, which the render
    /// service turns into a failed result. RecordCount is the number of prepared pages.
    /// </summary>
    public static ExportResultDto Export(Report report, string fileName, string format)
    {
        var (export, contentType, extension) = format.ToLowerInvariant() switch
        {
            ReportFormats.Pdf => ((ExportBase)new PDFSimpleExport(), "application/pdf", ".pdf"),
            ReportFormats.Html => (new HTMLExport(), "text/html", ".html"),
            _ => throw new NotSupportedException($"Unsupported report format: {format}")
        };

        using var stream = new MemoryStream();
        report.Export(export, stream);
        return new ExportResultDto
        {
            FileName = fileName + extension,
            ContentType = contentType,
            Data = stream.ToArray(),
            RecordCount = report.PreparedPageCount
        };
    }

    /// <summary>
    /// One PNG per prepared page, in page order, drawn at the given resolution.
    /// </summary>
    public static IReadOnlyList<byte[]> ExportPageImages(Report report, int dpi)
    {
        var pages = new List<byte[]>(report.PreparedPageCount);
        for (var page = 1; page <= report.PreparedPageCount; page++)
        {
            using var stream = new MemoryStream();
            report.Export(new ImageExport { Resolution = dpi, PageNumber = page }, stream);
            pages.Add(stream.ToArray());
        }
        return pages;
    }

    /// <summary>
    /// Prefix plus identifier, without extension. Characters that are not allowed in file names,
    /// and spaces, become '_'. A blank identifier leaves the prefix alone, e.g. "invoice_".
    /// </summary>
    public static string BuildSafeFileName(string prefix, string? identifier)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var name = prefix + (identifier ?? string.Empty).Trim();
        var chars = name.Select(c => Array.IndexOf(invalid, c) >= 0 || char.IsWhiteSpace(c) ? '_' : c).ToArray();
        return chars.Length > 0 ? new string(chars) : "report";
    }
}
