// Stand-in for FastReport.Report (the FastReport renderer is not served here). It holds only the
// members that ValmeRex.Reporting calls. The template text is our own plain XML (see ReportBand),
// not the vendor's FRX layout.
using System.Collections;
using System.Globalization;
using System.Xml.Linq;
using FastReport.Engine;
using FastReport.Export;

namespace FastReport;

/// <summary>
/// A report: a template loaded with <see cref="LoadFromString"/>, data sources registered by name,
/// and the pages laid out by <see cref="Prepare"/> for the exports.
/// </summary>
public class Report : IDisposable
{
    private readonly Dictionary<string, IEnumerable> _dataSources = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<ReportBand> _bands = new();
    private PreparedReport? _prepared;

    /// <summary>Report title printed under the header band. Read from the template.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Culture used to format dates and numbers. Defaults to the current culture.</summary>
    public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

    /// <summary>Lays the pages out right to left (labels and table columns mirrored).</summary>
    public bool RightToLeft { get; set; }

    /// <summary>Number format used by fields whose Format is "Currency". Null prints the plain amount ("N2") in <see cref="Culture"/>.</summary>
    public NumberFormatInfo? CurrencyFormat { get; set; }

    /// <summary>Bands read from the template, in order.</summary>
    public IReadOnlyList<ReportBand> Bands => _bands;

    /// <summary>Number of pages laid out by the last <see cref="Prepare"/>; 0 before it.</summary>
    public int PreparedPageCount => _prepared?.Pages.Count ?? 0;

    internal PreparedReport PreparedReport =>
        _prepared ?? throw new InvalidOperationException("The report has not been prepared. Call Prepare first.");

    /// <summary>
    /// Reads the template text:
    /// <c>&lt;Report Title="..."&gt;&lt;Band Source="..." Layout="Header|Fields|Table|Footer" Title="..."&gt;&lt;Field Name="..." Text="..." Format="..." VisibleIf="Source.Field"/&gt;...</c>
    /// </summary>
    public void LoadFromString(string template)
    {
        var root = XDocument.Parse(template).Root
            ?? throw new FormatException("The report template has no root element.");
        if (root.Name.LocalName != "Report")
            throw new FormatException($"The report template must start with <Report>, not <{root.Name.LocalName}>.");

        Title = (string?)root.Attribute("Title") ?? string.Empty;
        _bands.Clear();
        foreach (var element in root.Elements("Band"))
            _bands.Add(ReportBand.FromXml(element));
        _prepared = null;
    }

    /// <summary>Registers a collection under a name that bands refer to by their Source.</summary>
    public void RegisterData(IEnumerable data, string name)
    {
        _dataSources[name] = data;
    }

    /// <summary>Formats the registered data and lays out the pages.</summary>
    public void Prepare()
    {
        var sections = ReportDataBinder.Bind(this, _bands, _dataSources);
        _prepared = new PreparedReport(Title, RightToLeft, Culture, sections, PageLayout.Build(Title, RightToLeft, sections));
    }

    /// <summary>Writes the prepared report to the stream in the export's format.</summary>
    public void Export(ExportBase export, Stream stream)
    {
        export.Export(PreparedReport, stream);
    }

    public void Dispose()
    {
        _dataSources.Clear();
        _prepared = null;
        GC.SuppressFinalize(this);
    }
}
