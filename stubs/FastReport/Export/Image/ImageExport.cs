// Stand-in for FastReport.Export.Image.ImageExport (the FastReport renderer is not served here):
// draws one laid-out page as a PNG with SkiaSharp, using the same font file as the PDF export.
using FastReport.Engine;
using SkiaSharp;

namespace FastReport.Export.Image;

/// <summary>
/// Draws only the page chosen by PageNumber, and always as a PNG. Layout points are scaled by
/// Resolution/72, so the default 96 dpi gives a factor of about 1.333. FastReport's ImageExport
/// instead exports a page range and offers several image formats.
/// </summary>
public class ImageExport : ExportBase
{
    /// <summary>Dots per inch of the image.</summary>
    public int Resolution { get; set; } = 96;

    /// <summary>The page to draw, counted from 1.</summary>
    public int PageNumber { get; set; } = 1;

    internal override void Export(PreparedReport report, Stream stream)
    {
        var page = report.Pages[PageNumber - 1];
        var scale = Resolution / 72f;
        var width = (int)Math.Ceiling(LayoutPage.Width * scale);
        var height = (int)Math.Ceiling(LayoutPage.Height * scale);

        using var regular = SKTypeface.FromFile(StandInFonts.RegularFile);
        using var bold = SKTypeface.FromFile(StandInFonts.BoldFile);
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            canvas.Scale(scale);
            using var paint = new SKPaint { IsAntialias = true, Color = SKColors.Black };
            foreach (var item in page.Items)
            {
                switch (item)
                {
                    case TextItem text:
                        using (var font = new SKFont(text.Bold ? bold : regular, (float)text.Size))
                        {
                            paint.Style = SKPaintStyle.Fill;
                            var baseline = (float)text.Y - font.Metrics.Ascent;
                            var (x, align) = text.Align switch
                            {
                                TextAlign.Center => (text.X + text.Width / 2, SKTextAlign.Center),
                                TextAlign.Right => (text.X + text.Width, SKTextAlign.Right),
                                _ => (text.X, SKTextAlign.Left)
                            };
                            canvas.DrawText(text.Text, (float)x, baseline, align, font, paint);
                        }
                        break;
                    case LineItem line:
                        paint.Style = SKPaintStyle.Stroke;
                        paint.StrokeWidth = (float)line.Thickness;
                        canvas.DrawLine((float)line.X1, (float)line.Y1, (float)line.X2, (float)line.Y2, paint);
                        break;
                    case BoxItem box:
                        using (var fill = new SKPaint { Color = new SKColor(box.Gray, box.Gray, box.Gray), Style = SKPaintStyle.Fill })
                            canvas.DrawRect((float)box.X, (float)box.Y, (float)box.Width, (float)box.Height, fill);
                        break;
                    case ImageItem image:
                        using (var picture = SKBitmap.Decode(image.Data))
                        {
                            if (picture is null)
                                break;
                            var fit = Math.Min(image.Width / picture.Width, image.Height / picture.Height);
                            canvas.DrawBitmap(picture, SKRect.Create((float)image.X, (float)image.Y, (float)(picture.Width * fit), (float)(picture.Height * fit)));
                        }
                        break;
                }
            }
        }

        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        png.SaveTo(stream);
    }
}
