// Part of the FastReport stand-in (the FastReport renderer is not served here): finds a TrueType
// font on the machine at run time (DejaVu Sans on Debian: package fonts-dejavu-core; Liberation
// Sans, or Arial on Windows) and serves it to PDFsharp, which has no font source of its own on Linux.
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace FastReport.Engine;

internal sealed class StandInFonts : IFontResolver
{
    public const string FamilyName = "StandIn Sans";

    private static readonly string[][] Candidates =
    [
        ["DejaVuSans.ttf", "DejaVuSans-Bold.ttf"],
        ["LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf"],
        ["arial.ttf", "arialbd.ttf"],
    ];

    private static readonly Lazy<(string Regular, string Bold)> Files = new(FindFiles);
    private static readonly object Gate = new();
    private static bool _registered;

    public static string RegularFile => Files.Value.Regular;
    public static string BoldFile => Files.Value.Bold;

    /// <summary>Installs the resolver once, unless the host already set one.</summary>
    public static void EnsureRegistered()
    {
        lock (Gate)
        {
            if (_registered)
                return;
            if (GlobalFontSettings.FontResolver is null)
                GlobalFontSettings.FontResolver = new StandInFonts();
            _registered = true;
        }
    }

    /// <summary>
    /// completeFile embeds the whole font file rather than a subset: PDFsharp's subset drops parts
    /// of some composite glyphs (e.g. Arabic presentation forms), so text in those scripts needs it.
    /// </summary>
    public static XFont Font(double size, bool bold, bool completeFile = false)
    {
        EnsureRegistered();
        var style = bold ? XFontStyleEx.Bold : XFontStyleEx.Regular;
        return completeFile
            ? new XFont(FamilyName, size, style, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode, PdfSharp.Pdf.PdfFontEmbedding.EmbedCompleteFontFile))
            : new XFont(FamilyName, size, style);
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        => new(bold ? "StandIn#Bold" : "StandIn#Regular");

    public byte[]? GetFont(string faceName)
        => File.ReadAllBytes(faceName == "StandIn#Bold" ? BoldFile : RegularFile);

    private static (string Regular, string Bold) FindFiles()
    {
        var roots = new List<string> { "/usr/share/fonts", "/usr/local/share/fonts" };
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        if (!string.IsNullOrEmpty(windows))
            roots.Insert(0, windows);

        var files = roots.Where(Directory.Exists)
            .SelectMany(root => Directory.EnumerateFiles(root, "*.ttf", SearchOption.AllDirectories))
            .ToList();
        foreach (var pair in Candidates)
        {
            var regular = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), pair[0], StringComparison.OrdinalIgnoreCase));
            if (regular is null)
                continue;
            var bold = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), pair[1], StringComparison.OrdinalIgnoreCase));
            return (regular, bold ?? regular);
        }
        throw new InvalidOperationException(
            "No TrueType font found for the report renderer (looked for DejaVu Sans, Liberation Sans, Arial). On Debian install fonts-dejavu-core.");
    }
}
