// Stand-in for FastReport's band objects (the FastReport renderer is not served here): one band of
// our plain template format, bound to one registered data source.
using System.Xml.Linq;

namespace FastReport;

/// <summary>How a band lays out its data source.</summary>
public enum BandLayout
{
    /// <summary>First field large and centred, the rest as small centred lines (clinic branding).</summary>
    Header,
    /// <summary>Label and value pairs for each row (single-row sources).</summary>
    Fields,
    /// <summary>One table row for each data row (list sources).</summary>
    Table,
    /// <summary>Small centred lines after the content.</summary>
    Footer
}

/// <summary>One band of the template.</summary>
public sealed class ReportBand
{
    public string Source { get; set; } = string.Empty;
    public BandLayout Layout { get; set; } = BandLayout.Fields;
    public string? Title { get; set; }
    /// <summary>Fields to show. Empty shows every simple public property of the rows.</summary>
    public List<ReportField> Fields { get; } = new();

    internal static ReportBand FromXml(XElement element)
    {
        var band = new ReportBand
        {
            Source = (string?)element.Attribute("Source") ?? throw new FormatException("A <Band> needs a Source."),
            Title = (string?)element.Attribute("Title"),
            Layout = Enum.Parse<BandLayout>((string?)element.Attribute("Layout") ?? nameof(BandLayout.Fields), ignoreCase: true)
        };
        foreach (var field in element.Elements("Field"))
        {
            band.Fields.Add(new ReportField
            {
                Name = (string?)field.Attribute("Name") ?? throw new FormatException("A <Field> needs a Name."),
                Text = (string?)field.Attribute("Text"),
                Format = (string?)field.Attribute("Format"),
                VisibleIf = (string?)field.Attribute("VisibleIf")
            });
        }
        return band;
    }
}

/// <summary>One field of a band: a property of the data rows and its caption.</summary>
public sealed class ReportField
{
    public string Name { get; set; } = string.Empty;
    /// <summary>Caption; the field name when not set.</summary>
    public string? Text { get; set; }
    /// <summary>"Currency", "Image", or a .NET format string for dates and numbers.</summary>
    public string? Format { get; set; }
    /// <summary>"Source.Field" naming a bool; the field shows only when it is true.</summary>
    public string? VisibleIf { get; set; }

    public string Caption => string.IsNullOrEmpty(Text) ? Name : Text;
}
