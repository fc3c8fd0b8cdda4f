// Part of the FastReport stand-in (the FastReport renderer is not served here): lays the prepared
// sections out on A4 pages as positioned text, lines, boxes and images (in points), which the PDF
// and image exports draw the same way.
using PdfSharp.Drawing;

namespace FastReport.Engine;

/// <summary>
/// Lays the prepared sections out on A4-sized pages (595.28 by 841.89 points) as positioned text,
/// line, box and image items. Build opens a measuring context and puts the title before the first
/// section that is not a Header, or at the end if no such section exists. It then sends each
/// section to the method for its layout and finally stamps "n / total" on every page. The methods
/// share the current page and a vertical cursor: each one advances the cursor and calls EnsureRoom,
/// which opens a new page when the next block would pass the bottom limit, unless the cursor is
/// still at the top margin. For right-to-left reports, text, box and image positions are mirrored
/// across the content area, and table headers are drawn again on each new page.
/// </summary>
internal enum TextAlign { Left, Center, Right }

internal abstract record LayoutItem;
internal sealed record TextItem(double X, double Y, double Width, string Text, double Size, bool Bold, TextAlign Align) : LayoutItem;
internal sealed record LineItem(double X1, double Y1, double X2, double Y2, double Thickness) : LayoutItem;
internal sealed record BoxItem(double X, double Y, double Width, double Height, byte Gray) : LayoutItem;
internal sealed record ImageItem(double X, double Y, double Width, double Height, byte[] Data) : LayoutItem;

internal sealed class LayoutPage
{
    public const double Width = 595.28;
    public const double Height = 841.89;
    public List<LayoutItem> Items { get; } = new();
}

internal sealed class PageLayout
{
    private const double Margin = 40;
    private const double Left = Margin;
    private const double Right = LayoutPage.Width - Margin;
    private const double Bottom = LayoutPage.Height - Margin - 16;
    private const double ContentWidth = Right - Left;
    private const double BodySize = 9;
    private const double TableSize = 8.5;

    private readonly bool _rightToLeft;
    private readonly XGraphics _measure;
    private readonly List<LayoutPage> _pages = new();
    private LayoutPage _page = null!;
    private double _y;

    private PageLayout(bool rightToLeft, XGraphics measure)
    {
        _rightToLeft = rightToLeft;
        _measure = measure;
        NewPage();
    }

    public static IReadOnlyList<LayoutPage> Build(string title, bool rightToLeft, IReadOnlyList<PreparedSection> sections)
    {
        StandInFonts.EnsureRegistered();
        using var measure = XGraphics.CreateMeasureContext(new XSize(LayoutPage.Width, LayoutPage.Height), XGraphicsUnit.Point, XPageDirection.Downwards);
        var layout = new PageLayout(rightToLeft, measure);

        var titleDone = false;
        foreach (var section in sections)
        {
            if (section.Layout != BandLayout.Header && !titleDone)
            {
                layout.AddTitle(title);
                titleDone = true;
            }
            switch (section.Layout)
            {
                case BandLayout.Header: layout.AddHeader(section); break;
                case BandLayout.Fields: layout.AddFields(section); break;
                case BandLayout.Table: layout.AddTable(section); break;
                case BandLayout.Footer: layout.AddFooter(section); break;
            }
        }
        if (!titleDone)
            layout.AddTitle(title);

        layout.AddPageNumbers();
        return layout._pages;
    }

    private void NewPage()
    {
        _page = new LayoutPage();
        _pages.Add(_page);
        _y = Margin;
    }

    private void EnsureRoom(double height)
    {
        if (_y + height > Bottom && _y > Margin)
            NewPage();
    }

    private static double LineHeight(double size) => size * 1.3;

    // Boxes are computed left to right and mirrored here for right-to-left reports.
    private void Text(double x, double width, double y, string text, double size, bool bold, TextAlign align)
    {
        if (_rightToLeft)
        {
            x = Left + Right - x - width;
            align = align switch { TextAlign.Left => TextAlign.Right, TextAlign.Right => TextAlign.Left, _ => align };
        }
        _page.Items.Add(new TextItem(x, y, width, VisualText.ToVisual(text, _rightToLeft), size, bold, align));
    }

    private void Box(double x, double y, double width, double height, byte gray)
    {
        if (_rightToLeft)
            x = Left + Right - x - width;
        _page.Items.Add(new BoxItem(x, y, width, height, gray));
    }

    private void Image(double x, double y, double width, double height, byte[] data)
    {
        if (_rightToLeft)
            x = Left + Right - x - width;
        _page.Items.Add(new ImageItem(x, y, width, height, data));
    }

    private void Rule(double thickness = 0.6)
    {
        _page.Items.Add(new LineItem(Left, _y, Right, _y, thickness));
    }

    private List<string> Wrap(string text, double size, bool bold, double width)
    {
        var font = StandInFonts.Font(size, bold);
        var lines = new List<string>();
        foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
        {
            var line = string.Empty;
            foreach (var word in paragraph.Split(' '))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (_measure.MeasureString(VisualText.ForMeasure(candidate), font).Width <= width)
                {
                    line = candidate;
                    continue;
                }
                if (line.Length > 0)
                    lines.Add(line);
                line = word;
                // A word wider than the box is cut where it no longer fits.
                while (line.Length > 1 && _measure.MeasureString(VisualText.ForMeasure(line), font).Width > width)
                {
                    var cut = line.Length - 1;
                    while (cut > 1 && _measure.MeasureString(VisualText.ForMeasure(line[..cut]), font).Width > width)
                        cut--;
                    lines.Add(line[..cut]);
                    line = line[cut..];
                }
            }
            lines.Add(line);
        }
        return lines;
    }

    private void Lines(double x, double width, IReadOnlyList<string> lines, double size, bool bold, TextAlign align)
    {
        var y = _y;
        foreach (var line in lines)
        {
            Text(x, width, y, line, size, bold, align);
            y += LineHeight(size);
        }
    }

    private void AddTitle(string title)
    {
        if (string.IsNullOrWhiteSpace(title))
            return;
        var lines = Wrap(title, 15, true, ContentWidth);
        EnsureRoom(lines.Count * LineHeight(15) + 8);
        _y += 4;
        Lines(Left, ContentWidth, lines, 15, true, TextAlign.Center);
        _y += lines.Count * LineHeight(15) + 8;
    }

    private void AddSectionTitle(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
            return;
        EnsureRoom(LineHeight(11) * 3);
        _y += 4;
        Text(Left, ContentWidth, _y, title, 11, true, TextAlign.Left);
        _y += LineHeight(11);
        Rule(0.8);
        _y += 4;
    }

    private void AddHeader(PreparedSection section)
    {
        foreach (var row in section.Rows)
        {
            for (var i = 0; i < row.Count; i++)
            {
                if (row[i].Text.Length == 0)
                    continue;
                var size = i == 0 ? 16 : BodySize;
                var lines = Wrap(row[i].Text, size, i == 0, ContentWidth);
                EnsureRoom(lines.Count * LineHeight(size));
                Lines(Left, ContentWidth, lines, size, i == 0, TextAlign.Center);
                _y += lines.Count * LineHeight(size);
            }
        }
        _y += 4;
        Rule(1.2);
        _y += 8;
    }

    private void AddFooter(PreparedSection section)
    {
        _y += 10;
        foreach (var row in section.Rows)
        {
            foreach (var cell in row)
            {
                if (cell.Text.Length == 0)
                    continue;
                var lines = Wrap(cell.Text, 8, false, ContentWidth);
                EnsureRoom(lines.Count * LineHeight(8));
                Lines(Left, ContentWidth, lines, 8, false, TextAlign.Center);
                _y += lines.Count * LineHeight(8);
            }
        }
    }

    private void AddFields(PreparedSection section)
    {
        AddSectionTitle(section.Title);
        const double labelWidth = ContentWidth * 0.32;
        const double gap = 8;
        const double valueWidth = ContentWidth - labelWidth - gap;
        foreach (var row in section.Rows)
        {
            for (var i = 0; i < row.Count; i++)
            {
                var cell = row[i];
                // Empty values are left out, so a label never stands alone.
                if (cell.Text.Length == 0 && cell.Image is null)
                    continue;
                var label = Wrap(section.Captions[i], BodySize, true, labelWidth);
                if (cell.Image is not null)
                {
                    const double imageHeight = 60;
                    EnsureRoom(Math.Max(imageHeight, label.Count * LineHeight(BodySize)) + 4);
                    Lines(Left, labelWidth, label, BodySize, true, TextAlign.Left);
                    Image(Left + labelWidth + gap, _y, 180, imageHeight, cell.Image);
                    _y += Math.Max(imageHeight, label.Count * LineHeight(BodySize)) + 4;
                    continue;
                }
                var value = Wrap(cell.Text, BodySize, false, valueWidth);
                var height = Math.Max(label.Count, value.Count) * LineHeight(BodySize) + 3;
                if (height > Bottom - Margin)
                {
                    // A value longer than a page continues on the next pages.
                    EnsureRoom(LineHeight(BodySize) * 2);
                    Lines(Left, labelWidth, label, BodySize, true, TextAlign.Left);
                    foreach (var line in value)
                    {
                        EnsureRoom(LineHeight(BodySize));
                        Text(Left + labelWidth + gap, valueWidth, _y, line, BodySize, false, TextAlign.Left);
                        _y += LineHeight(BodySize);
                    }
                    _y += 3;
                    continue;
                }
                EnsureRoom(height);
                Lines(Left, labelWidth, label, BodySize, true, TextAlign.Left);
                Lines(Left + labelWidth + gap, valueWidth, value, BodySize, false, TextAlign.Left);
                _y += height;
            }
            _y += 6;
        }
    }

    private void AddTable(PreparedSection section)
    {
        AddSectionTitle(section.Title);
        var columns = section.Captions.Count;
        if (columns == 0)
        {
            EnsureRoom(LineHeight(BodySize));
            Text(Left, ContentWidth, _y, "\u2014", BodySize, false, TextAlign.Left);
            _y += LineHeight(BodySize) + 6;
            return;
        }
        var columnWidth = ContentWidth / columns;
        const double pad = 3;

        void HeaderRow()
        {
            var cells = section.Captions.Select(c => Wrap(c, TableSize, true, columnWidth - 2 * pad)).ToList();
            var height = cells.Max(c => c.Count) * LineHeight(TableSize) + 2 * pad;
            EnsureRoom(height + LineHeight(TableSize) + 2 * pad);
            Box(Left, _y, ContentWidth, height, 225);
            _y += pad;
            for (var c = 0; c < columns; c++)
                Lines(Left + c * columnWidth + pad, columnWidth - 2 * pad, cells[c], TableSize, true, TextAlign.Left);
            _y += height - pad;
        }

        HeaderRow();
        if (section.Rows.Count == 0)
        {
            Text(Left + pad, ContentWidth - 2 * pad, _y + pad, "\u2014", TableSize, false, TextAlign.Left);
            _y += LineHeight(TableSize) + 2 * pad;
        }
        foreach (var row in section.Rows)
        {
            var cells = row.Select(cell => Wrap(cell.Text, TableSize, false, columnWidth - 2 * pad)).ToList();
            var height = cells.Max(c => c.Count) * LineHeight(TableSize) + 2 * pad;
            if (_y + height > Bottom)
            {
                NewPage();
                HeaderRow();
            }
            _y += pad;
            for (var c = 0; c < columns; c++)
                Lines(Left + c * columnWidth + pad, columnWidth - 2 * pad, cells[c], TableSize, false, TextAlign.Left);
            _y += height - pad;
            Rule(0.3);
        }
        _y += 10;
    }

    private void AddPageNumbers()
    {
        for (var i = 0; i < _pages.Count; i++)
            _pages[i].Items.Add(new TextItem(Left, LayoutPage.Height - Margin, ContentWidth, $"{i + 1} / {_pages.Count}", 8, false, TextAlign.Center));
    }
}
