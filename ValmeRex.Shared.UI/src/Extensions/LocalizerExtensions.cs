using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Extensions;

/// <summary>
/// Localizes values that come from data rather than from the markup: server messages, stored
/// lookup values, template text and report titles. A value with no resource is shown as it is.
/// </summary>
public static class LocalizerExtensions
{
    /// <summary>Translates a message produced by the server (see <see cref="ServerMessages"/>).</summary>
    public static string ServerMessage(this IStringLocalizer localizer, string? message) =>
        ServerMessages.Translate(localizer, message ?? string.Empty);

    /// <summary>
    /// A stored lookup value (category, status, type) is its own resource key; values without a
    /// resource are shown unchanged.
    /// </summary>
    public static string Lookup(this IStringLocalizer localizer, string? value) =>
        string.IsNullOrWhiteSpace(value) ? value ?? string.Empty : localizer[value].Value;

    /// <summary>
    /// Text written into a clinic template (field labels, section titles): translated when the text
    /// is a resource key, otherwise kept as the clinic wrote it.
    /// </summary>
    public static string TemplateText(this IStringLocalizer localizer, string? text) =>
        string.IsNullOrWhiteSpace(text) ? text ?? string.Empty : localizer[text.Trim()].Value;

    /// <summary>The title of a report type: resource <c>ReportTitle{reportType}</c>, else the type name.</summary>
    public static string ReportTitle(this IStringLocalizer localizer, string? reportType)
    {
        if (string.IsNullOrWhiteSpace(reportType))
        {
            return string.Empty;
        }

        var title = localizer["ReportTitle" + reportType];
        return title.ResourceNotFound ? reportType : title.Value;
    }
}
