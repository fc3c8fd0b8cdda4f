// Stand-in for FastReport.Export.PdfSimple.PDFSimpleExport (the FastReport renderer is not served
// here): draws the laid-out pages into a PDF with PDFsharp. Text is drawn as PageLayout gives it:
// Arabic already shaped and in visual order (PDFsharp does no text shaping itself).
using FastReport.Engine;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FastReport.Export.PdfSimple;

/// <summary>
/// Adds one PDF page per laid-out page and draws its text, lines, grey boxes and images at their
/// layout positions. If any text on any page holds Arabic-script characters, the complete form of
/// the StandInFonts fonts is used for the whole document.
/// </summary>
public class PDFSimpleExport : ExportBase
{
    internal override void Export(PreparedReport report, Stream stream)
    {
        StandInFonts.EnsureRegistered();
        using var document = new PdfDocument();
        document.Info.Title = report.Title;
        document.Info.Creator = "ValmeRex";
        var completeFonts = report.Pages.Any(p => p.Items.OfType<TextItem>().Any(t => NeedsCompleteFont(t.Text)));
        foreach (var layoutPage in report.Pages)
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(LayoutPage.Width);
            page.Height = XUnit.FromPoint(LayoutPage.Height);
            using var graphics = XGraphics.FromPdfPage(page);
            foreach (var item in layoutPage.Items)
                Draw(graphics, item, completeFonts);
        }
        document.Save(stream, false);
    }

    private static bool NeedsCompleteFont(string text)
        => text.Any(c => c is >= '\u0600' and <= '\u06FF' or >= '\uFB50' and <= '\uFEFF');

    private static void Draw(XGraphics graphics, LayoutItem item, bool completeFonts)
    {
        switch (item)
        {
            case TextItem text:
                var font = StandInFonts.Font(text.Size, text.Bold, completeFonts);
                var format = text.Align switch
                {
                    TextAlign.Center => XStringFormats.TopCenter,
                    TextAlign.Right => XStringFormats.TopRight,
                    _ => XStringFormats.TopLeft
                };
                graphics.DrawString(text.Text, font, XBrushes.Black, new XRect(text.X, text.Y, text.Width, text.Size * 1.3), format);
                break;
            case LineItem line:
                graphics.DrawLine(new XPen(XColors.Black, line.Thickness), line.X1, line.Y1, line.X2, line.Y2);
                break;
            case BoxItem box:
                graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb(box.Gray, box.Gray, box.Gray)), box.X, box.Y, box.Width, box.Height);
                break;
            case ImageItem image:
                try
                {
                    using var data = new MemoryStream(image.Data);
                    using var picture = XImage.FromStream(data);
                    var scale = Math.Min(image.Width / picture.PointWidth, image.Height / picture.PointHeight);
                    graphics.DrawImage(picture, image.X, image.Y, picture.PointWidth * scale, picture.PointHeight * scale);
                }
                catch (Exception)
                {
                    // An image PDFsharp cannot read is left out rather than failing the whole page.
                }
                break;
        }
    }
}
