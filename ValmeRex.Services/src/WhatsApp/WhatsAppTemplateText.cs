using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// Translates between this product's own <c>{PlaceholderName}</c> convention and Meta's
/// provider-side <c>{{parameter_name}}</c> form, renders bodies against values and derives
/// provider template names. Kept as a small pure class so it can be unit tested on its own.
/// </summary>
public static partial class WhatsAppTemplateText
{
    /// <summary>
    /// Spaces are not allowed, so "{Patient Name}" stays literal. This also matches the inner "{x}"
    /// of "{{x}}", so ToProviderBody must only be given app-form bodies.
    /// </summary>
    [GeneratedRegex(@"\{([A-Za-z0-9_]+)\}")]
    private static partial Regex AppPlaceholder();

    /// <summary>
    /// Tolerates padding inside the braces, as in "{{ patient_name }}".
    /// </summary>
    [GeneratedRegex(@"\{\{\s*([A-Za-z0-9_]+)\s*\}\}")]
    private static partial Regex ProviderParameter();

    /// <summary>
    /// Runs after lowercasing, so each run of spaces, punctuation or non-ASCII collapses to a
    /// single underscore.
    /// </summary>
    [GeneratedRegex(@"[^a-z0-9_]+")]
    private static partial Regex InvalidNameCharacters();

    /// <summary>
    /// Distinct placeholder names in <paramref name="body"/>, first-occurrence order, or an empty
    /// list for a null/empty body.
    /// </summary>
    public static IReadOnlyList<string> Placeholders(string body) =>
        string.IsNullOrEmpty(body)
            ? []
            : AppPlaceholder().Matches(body).Select(m => m.Groups[1].Value).Distinct(StringComparer.Ordinal).ToList();

    /// <summary>
    /// Renders <paramref name="body"/> ('{Name}' form) against <paramref name="values"/>, leaving
    /// any placeholder not present in the dictionary untouched rather than blanking it out, so a
    /// typo in a template shows up as an obviously literal "{Name}" in the next message instead
    /// of as a silent empty gap nobody notices.
    /// </summary>
    public static string Render(string body, IReadOnlyDictionary<string, string> values)
    {
        if (string.IsNullOrEmpty(body))
        {
            return string.Empty;
        }

        return AppPlaceholder().Replace(body, match => values.TryGetValue(match.Groups[1].Value, out var value) ? value : match.Value);
    }

    /// <summary>Converts a locally-stored body ('{PatientName}' form) to Meta's '{{patient_name}}' form.</summary>
    public static string ToProviderBody(string body) =>
        AppPlaceholder().Replace(body, match => "{{" + ToParameterName(match.Groups[1].Value) + "}}");

    /// <summary>Inverse of <see cref="ToProviderBody"/>, for a body read back out of Meta's own store.</summary>
    public static string FromProviderBody(string text) =>
        ProviderParameter().Replace(text, match => "{" + ToPlaceholderName(match.Groups[1].Value) + "}");

    /// <summary>'PatientName' ⇒ 'patient_name', since Meta's parameter convention is snake_case.</summary>
    public static string ToParameterName(string placeholder)
    {
        // Numeric names such as "1" pass through unchanged, which keeps the positional form.
        if (placeholder.All(char.IsDigit))
        {
            return placeholder;
        }

        var sb = new StringBuilder(placeholder.Length + 4);
        for (var i = 0; i < placeholder.Length; i++)
        {
            var c = placeholder[i];
            // "PatientName" becomes "patient_name" and "HTTPCode" becomes "h_t_t_p_code". An
            // existing underscore is not doubled, so "Patient_Name" also becomes "patient_name".
            if (char.IsUpper(c) && i > 0 && placeholder[i - 1] != '_')
            {
                sb.Append('_');
            }

            sb.Append(char.ToLowerInvariant(c));
        }

        return sb.ToString();
    }

    /// <summary>'patient_name' ⇒ 'PatientName', the inverse of <see cref="ToParameterName"/>.</summary>
    public static string ToPlaceholderName(string parameter)
    {
        if (parameter.All(char.IsDigit))
        {
            return parameter;
        }

        // Empty pieces are dropped, so "a__b" becomes "AB". Because of this, "Patient_Name" does
        // not round-trip: it comes back as "PatientName".
        return string.Concat(parameter.Split('_', StringSplitOptions.RemoveEmptyEntries)
            .Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
    }

    /// <summary>
    /// Whether the body has placeholders and all of them are numeric (<c>{1}</c>, <c>{2}</c>).
    /// </summary>
    public static bool UsesPositionalParameters(string body)
    {
        var placeholders = Placeholders(body);
        // An empty body and a mixed body such as "{1} {Name}" both give false.
        return placeholders.Count > 0 && placeholders.All(name => name.All(char.IsDigit));
    }

    /// <summary>A stable 1-512 character ASCII identifier for Meta from this product's own catalogue name.</summary>
    public static string ToProviderTemplateName(string name)
    {
        // FormKD splits accents off letters, and the marks then become underscores. For example,
        // "Café" becomes "cafe_" and trims to "cafe", and "Follow-up" becomes "follow_up".
        var candidate = InvalidNameCharacters()
            .Replace(name.Normalize(NormalizationForm.FormKD).ToLower(CultureInfo.InvariantCulture), "_")
            .Trim('_');
        // A name with no ASCII letters or digits, such as one written only in Arabic, trims to
        // empty.
        if (candidate.Length == 0)
        {
            candidate = "template";
        }

        // Cutting at 512 can leave a trailing underscore, because the trim has already run.
        return candidate.Length <= 512 ? candidate : candidate[..512];
    }
}
