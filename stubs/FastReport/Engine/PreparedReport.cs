// Part of the FastReport stand-in (the FastReport renderer is not served here): the formatted data
// and laid-out pages that the exports write.
using System.Globalization;

namespace FastReport.Engine;

/// <summary>A formatted cell: text, or image bytes for fields whose Format is "Image".</summary>
internal sealed record PreparedCell(string Text, byte[]? Image = null);

/// <summary>One band after binding: its captions and the formatted rows.</summary>
internal sealed record PreparedSection(BandLayout Layout, string? Title, IReadOnlyList<string> Captions, IReadOnlyList<IReadOnlyList<PreparedCell>> Rows);

internal sealed record PreparedReport(
    string Title,
    bool RightToLeft,
    CultureInfo Culture,
    IReadOnlyList<PreparedSection> Sections,
    IReadOnlyList<LayoutPage> Pages);
