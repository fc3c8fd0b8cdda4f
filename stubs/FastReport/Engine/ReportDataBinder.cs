// Part of the FastReport stand-in (the FastReport renderer is not served here): reads the fields of
// the registered rows and formats them with the report's culture and currency format.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace FastReport.Engine;

/// <summary>
/// Builds one PreparedSection per band whose source is registered. Rows are read by reflection: the
/// band's listed fields are used, or, when it lists none, every public, non-indexed, simple-typed
/// property of the first row. A listed field is dropped when its VisibleIf names a registered
/// source and a property that reads false on that source's first non-null row. Each value is then
/// formatted with the report's culture and currency format.
/// </summary>
internal static class ReportDataBinder
{
    public static List<PreparedSection> Bind(Report report, IReadOnlyList<ReportBand> bands, IReadOnlyDictionary<string, IEnumerable> dataSources)
    {
        var sections = new List<PreparedSection>();
        foreach (var band in bands)
        {
            // A band whose source was not registered is left out, as an unbound band prints nothing.
            if (!dataSources.TryGetValue(band.Source, out var data))
                continue;

            var rows = data.Cast<object?>().Where(r => r is not null).Cast<object>().ToList();
            var fields = band.Fields.Count > 0
                ? band.Fields.Where(f => IsVisible(f, dataSources)).ToList()
                : AutoFields(rows);
            // A band whose listed fields are all hidden prints nothing, not even its title.
            if (band.Fields.Count > 0 && fields.Count == 0)
                continue;

            var formatted = rows
                .Select(row => (IReadOnlyList<PreparedCell>)fields.Select(f => FormatCell(report, ReadValue(row, f.Name), f.Format)).ToList())
                .ToList();
            sections.Add(new PreparedSection(band.Layout, band.Title, fields.Select(f => f.Caption).ToList(), formatted));
        }
        return sections;
    }

    private static bool IsVisible(ReportField field, IReadOnlyDictionary<string, IEnumerable> dataSources)
    {
        if (string.IsNullOrEmpty(field.VisibleIf))
            return true;
        var dot = field.VisibleIf.IndexOf('.');
        if (dot < 0 || !dataSources.TryGetValue(field.VisibleIf[..dot], out var data))
            return true;
        var first = data.Cast<object?>().FirstOrDefault(r => r is not null);
        return first is null || ReadValue(first, field.VisibleIf[(dot + 1)..]) is not false;
    }

    private static List<ReportField> AutoFields(List<object> rows)
    {
        if (rows.Count == 0)
            return new List<ReportField>();
        return rows[0].GetType()
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
            .Select(p => new ReportField { Name = p.Name })
            .ToList();
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
            || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(DateOnly)
            || type == typeof(TimeOnly) || type == typeof(TimeSpan);
    }

    private static object? ReadValue(object row, string name)
    {
        var property = row.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (property is null)
            throw new InvalidOperationException($"Field '{name}' not found on {row.GetType().Name}.");
        return property.GetValue(row);
    }

    private static PreparedCell FormatCell(Report report, object? value, string? format)
    {
        var culture = report.Culture;
        if (value is null)
            return new PreparedCell(string.Empty);
        if (string.Equals(format, "Image", StringComparison.OrdinalIgnoreCase))
            return value is byte[] bytes ? new PreparedCell(string.Empty, bytes) : new PreparedCell(string.Empty);

        if (string.Equals(format, "Currency", StringComparison.OrdinalIgnoreCase))
        {
            // Without a currency format the amount prints plain, as "300.00", with no currency sign.
            IFormatProvider provider = report.CurrencyFormat ?? culture.NumberFormat;
            var pattern = report.CurrencyFormat is null ? "N2" : "C";
            return value switch
            {
                decimal d => new PreparedCell(d.ToString(pattern, provider)),
                double d => new PreparedCell(d.ToString(pattern, provider)),
                float f => new PreparedCell(f.ToString(pattern, provider)),
                int i => new PreparedCell(i.ToString(pattern, provider)),
                long l => new PreparedCell(l.ToString(pattern, provider)),
                _ => new PreparedCell(Convert.ToString(value, culture) ?? string.Empty)
            };
        }

        return value switch
        {
            string s => new PreparedCell(s),
            bool b => new PreparedCell(b ? "\u2713" : "\u2717"),
            DateTime dt => new PreparedCell(dt.ToString(format ?? (dt.TimeOfDay == TimeSpan.Zero ? "d" : "g"), culture)),
            DateTimeOffset dto => new PreparedCell(dto.ToString(format ?? "g", culture)),
            DateOnly date => new PreparedCell(date.ToString(format ?? "d", culture)),
            TimeOnly time => new PreparedCell(time.ToString(format ?? "t", culture)),
            IFormattable formattable => new PreparedCell(formattable.ToString(format, culture)),
            IEnumerable sequence => new PreparedCell(string.Join(", ", sequence.Cast<object?>().Select(o => Convert.ToString(o, culture)))),
            _ => new PreparedCell(Convert.ToString(value, culture) ?? string.Empty)
        };
    }
}
