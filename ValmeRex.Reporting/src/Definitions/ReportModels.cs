using System.Collections;

namespace ValmeRex.Reporting.Definitions;

/// <summary>
/// A named collection bound to a report.
/// </summary>
public sealed class ReportDataSource
{
    /// <summary>
    /// The collection is stored as given, not copied, so later changes to it show in the render.
    /// </summary>
    public ReportDataSource(string name, IEnumerable data)
    {
        Name = name;
        Data = data;
    }

    public string Name { get; }
    public IEnumerable Data { get; }
}

/// <summary>
/// The dataset for one render: an ordered list of data sources plus a file-name hint.
/// </summary>
public sealed class ReportRenderPayload
{
    /// <summary>Prefix of the generated file name, e.g. "invoice_".</summary>
    public string FileNamePrefix { get; set; } = "report_";

    /// <summary>Identifier appended to the prefix, e.g. the invoice number.</summary>
    public string FileNameIdentifier { get; set; } = string.Empty;

    /// <summary>Ordered data sources bound to the report.</summary>
    public List<ReportDataSource> DataSources { get; } = new();

    /// <summary>Adds a collection bound by name.</summary>
    public ReportRenderPayload Add(string name, IEnumerable data)
    {
        // Names are not checked: two sources with the same name both stay, in the order they were
        // added.
        DataSources.Add(new ReportDataSource(name, data));
        return this;
    }

    /// <summary>Adds a single object bound as a one-row data source (e.g. branding header).</summary>
    public ReportRenderPayload AddSingle<T>(string name, T item)
    {
        // Wraps the item in a one-element array so a single object binds like a table. A null item
        // gives a one-row source holding null.
        DataSources.Add(new ReportDataSource(name, new[] { item! }));
        return this;
    }

    /// <summary>Sets the file name prefix and identifier.</summary>
    public ReportRenderPayload WithFileName(string prefix, string identifier)
    {
        // Both parts are replaced. The defaults "report_" and empty apply only when this is never
        // called.
        FileNamePrefix = prefix;
        FileNameIdentifier = identifier;
        return this;
    }
}
