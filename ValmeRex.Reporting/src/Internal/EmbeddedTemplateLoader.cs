using System.Reflection;

namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Reads the factory report templates embedded in this assembly (src/Templates/*.frx). Resources
/// are matched by the end of their manifest name, so "Invoice.frx" finds
/// "ValmeRex.Reporting.src.Templates.Invoice.frx".
/// </summary>
internal static class EmbeddedTemplateLoader
{
    private static readonly Assembly Assembly = typeof(EmbeddedTemplateLoader).Assembly;

    /// <summary>
    /// Returns the template text. A resource name that no embedded template has throws, since a
    /// definition then names a template that was never shipped.
    /// </summary>
    public static string LoadTemplate(string resourceName)
    {
        var manifestName = Assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Embedded report template not found: {resourceName}");

        using var stream = Assembly.GetManifestResourceStream(manifestName)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
