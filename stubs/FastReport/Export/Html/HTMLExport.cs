// Stand-in for FastReport.Export.Html.HTMLExport (the FastReport renderer is not served here): writes
// the prepared report as one self-contained HTML page (UTF-8, images embedded).
using System.Net;
using System.Text;
using FastReport.Engine;

namespace FastReport.Export.Html;

/// <summary>
/// Writes the prepared sections as flowing HTML. Header and footer bands become centred divs, field
/// bands become caption/value tables, and table bands become lists. The report title goes before
/// the first section that is not a header. Unlike FastReport's HTMLExport, it does not reproduce
/// the positioned page layout and has none of that class's options, and images are always embedded
/// as base64 data URIs.
/// </summary>
public class HTMLExport : ExportBase
{
    internal override void Export(PreparedReport report, Stream stream)
    {
        var html = new StringBuilder();
        var dir = report.RightToLeft ? "rtl" : "ltr";
        html.Append("<!DOCTYPE html>\n<html lang=\"").Append(Encode(report.Culture.Name)).Append("\" dir=\"").Append(dir).Append("\">\n<head>\n<meta charset=\"utf-8\">\n");
        html.Append("<title>").Append(Encode(report.Title)).Append("</title>\n");
        html.Append("<style>\nbody{font-family:'DejaVu Sans',Arial,sans-serif;font-size:10pt;margin:24px;color:#111}\n")
            .Append(".header{text-align:center;border-bottom:2px solid #333;padding-bottom:6px;margin-bottom:10px}\n")
            .Append(".header .main{font-size:16pt;font-weight:bold}\n.header div,.footer div{font-size:9pt}\n")
            .Append("h1{font-size:15pt;text-align:center}\nh2{font-size:11pt;border-bottom:1px solid #333;margin:14px 0 6px}\n")
            .Append("table{border-collapse:collapse;width:100%}\ntable.fields th{text-align:start;width:32%;vertical-align:top;padding:2px 8px 2px 0}\n")
            .Append("table.fields td{padding:2px 0;white-space:pre-wrap}\ntable.list th{background:#e1e1e1;text-align:start;padding:3px}\n")
            .Append("table.list td{border-bottom:1px solid #ccc;padding:3px;vertical-align:top;white-space:pre-wrap}\n")
            .Append(".footer{text-align:center;margin-top:14px}\nimg{max-height:80px}\n</style>\n</head>\n<body>\n");

        var titleDone = false;
        foreach (var section in report.Sections)
        {
            if (section.Layout != BandLayout.Header && !titleDone)
            {
                AppendTitle(html, report.Title);
                titleDone = true;
            }
            switch (section.Layout)
            {
                case BandLayout.Header:
                case BandLayout.Footer:
                    var cssClass = section.Layout == BandLayout.Header ? "header" : "footer";
                    foreach (var row in section.Rows)
                    {
                        html.Append("<div class=\"").Append(cssClass).Append("\">\n");
                        for (var i = 0; i < row.Count; i++)
                        {
                            if (row[i].Text.Length == 0)
                                continue;
                            html.Append(i == 0 && section.Layout == BandLayout.Header ? "<div class=\"main\">" : "<div>")
                                .Append(Encode(row[i].Text)).Append("</div>\n");
                        }
                        html.Append("</div>\n");
                    }
                    break;
                case BandLayout.Fields:
                    AppendSectionTitle(html, section.Title);
                    foreach (var row in section.Rows)
                    {
                        html.Append("<table class=\"fields\">\n");
                        for (var i = 0; i < row.Count; i++)
                        {
                            if (row[i].Text.Length == 0 && row[i].Image is null)
                                continue;
                            html.Append("<tr><th>").Append(Encode(section.Captions[i])).Append("</th><td>")
                                .Append(Cell(row[i])).Append("</td></tr>\n");
                        }
                        html.Append("</table>\n");
                    }
                    break;
                case BandLayout.Table:
                    AppendSectionTitle(html, section.Title);
                    html.Append("<table class=\"list\">\n<thead><tr>");
                    foreach (var caption in section.Captions)
                        html.Append("<th>").Append(Encode(caption)).Append("</th>");
                    html.Append("</tr></thead>\n<tbody>\n");
                    if (section.Rows.Count == 0)
                        html.Append("<tr><td colspan=\"").Append(Math.Max(1, section.Captions.Count)).Append("\">&#8212;</td></tr>\n");
                    foreach (var row in section.Rows)
                    {
                        html.Append("<tr>");
                        foreach (var cell in row)
                            html.Append("<td>").Append(Cell(cell)).Append("</td>");
                        html.Append("</tr>\n");
                    }
                    html.Append("</tbody>\n</table>\n");
                    break;
            }
        }
        if (!titleDone)
            AppendTitle(html, report.Title);
        html.Append("</body>\n</html>\n");

        var bytes = new UTF8Encoding(false).GetBytes(html.ToString());
        stream.Write(bytes, 0, bytes.Length);
    }

    private static void AppendTitle(StringBuilder html, string title)
    {
        if (!string.IsNullOrWhiteSpace(title))
            html.Append("<h1>").Append(Encode(title)).Append("</h1>\n");
    }

    private static void AppendSectionTitle(StringBuilder html, string? title)
    {
        if (!string.IsNullOrWhiteSpace(title))
            html.Append("<h2>").Append(Encode(title)).Append("</h2>\n");
    }

    private static string Cell(PreparedCell cell)
    {
        if (cell.Image is null)
            return Encode(cell.Text);
        var mime = cell.Image.Length > 3 && cell.Image[0] == 0xFF && cell.Image[1] == 0xD8 ? "image/jpeg" : "image/png";
        return $"<img alt=\"\" src=\"data:{mime};base64,{Convert.ToBase64String(cell.Image)}\">";
    }

    private static string Encode(string text) => WebUtility.HtmlEncode(text);
}
