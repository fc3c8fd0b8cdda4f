/*
 * Maps server text onto localized resources, one line at a time. Each line is first tried as an
 * exact Msg.<text> key. Otherwise it is matched against the Msg.* keys that contain {n}
 * placeholders; these are turned into regexes and tried longest literal first. Each captured
 * argument is localized through Entity.* or plain keys, or, when it contains spaces, translated
 * again up to two nested levels. Lines that match nothing come back unchanged, and a stripped
 * trailing period is restored.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Localizes server strings while leaving unknown API text unchanged.
/// Templates and arguments are derived from the active <c>Msg.*</c> resources.
/// </summary>
public static class ServerMessages
{
    public const string MessagePrefix = "Msg.";
    public const string EntityPrefix = "Entity.";

    private static readonly Regex Placeholder = new(@"\{(\d+)\}", RegexOptions.Compiled);
    /// <summary>
    /// Keyed by localizer type only, so the first GetAllStrings result is reused for every later
    /// call with the same localizer type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Template[]> Templates = new();

    public static string Translate(IStringLocalizer strings, string message)
    {
        // Null becomes an empty string; whitespace-only text is returned as is.
        if (string.IsNullOrWhiteSpace(message)) return message ?? string.Empty;
        if (!message.Contains('\n')) return TranslateLine(strings, message, depth: 0);

        var lines = message.Split('\n');
        for (var i = 0; i < lines.Length; i++)
            lines[i] = TranslateLine(strings, lines[i].TrimEnd('\r'), depth: 0);
        // Output lines are joined with Environment.NewLine, so "\n" or "\r\n" input comes back
        // with the platform separator.
        return string.Join(Environment.NewLine, lines);
    }

    private static string TranslateLine(IStringLocalizer strings, string line, int depth)
    {
        var trimmed = line.Trim();
        // Trailing dots and spaces are stripped so "Saved." and "Saved" share one key. If anything
        // was stripped, one period is restored later, so "Saved..." ends with a single period.
        var body = trimmed.TrimEnd('.', ' ');
        if (body.Length == 0) return line;
        var period = body.Length < trimmed.Length ? "." : string.Empty;

        var exact = strings[MessagePrefix + body];
        if (!exact.ResourceNotFound) return WithPeriod(exact.Value, period);

        // Longest literal first makes the most specific template win. For "Patient X not found",
        // "Msg.Patient {0} not found" (18 literal characters) is tried before "Msg.{0} not found"
        // (10 literal characters), giving the argument "X".
        foreach (var template in GetTemplates(strings))
        {
            var match = template.Pattern.Match(body);
            if (!match.Success) continue;

            var arguments = new object?[template.ArgumentCount];
            for (var i = 0; i < arguments.Length; i++)
                arguments[i] = TranslateArgument(strings, match.Groups["a" + i].Value, depth);
            return WithPeriod(strings[template.Name, arguments].Value, period);
        }

        return line;
    }

    private static string TranslateArgument(IStringLocalizer strings, string value, int depth)
    {
        // For example, "patient record" becomes "PatientRecord", looked up as Entity.PatientRecord
        // and then PatientRecord.
        var key = ToPascalCase(value);
        if (key.Length > 0)
        {
            var entity = strings[EntityPrefix + key];
            if (!entity.ResourceNotFound) return entity.Value;

            var generic = strings[key];
            if (!generic.ResourceNotFound) return generic.Value;
        }

        // The top-level call runs at depth 0, so an argument can recurse at depth 1 and 2 but no
        // deeper.
        return depth < 2 && value.Contains(' ')
            ? TranslateLine(strings, value, depth + 1)
            : value;
    }

    private static string ToPascalCase(string value)
    {
        var keyBuilder = new StringBuilder(value.Length);
        foreach (var word in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // A word with any punctuation empties the whole key, which skips the resource lookups.
            if (!word.All(char.IsLetterOrDigit)) return string.Empty;
            keyBuilder.Append(char.ToUpperInvariant(word[0])).Append(word, 1, word.Length - 1);
        }

        return keyBuilder.ToString();
    }

    private static string WithPeriod(string value, string period) =>
        period.Length > 0 && value is not [.., '.' or '!' or '؟'] ? value + period : value;

    private static Template[] GetTemplates(IStringLocalizer strings) =>
        Templates.GetOrAdd(strings.GetType(), _ => strings.GetAllStrings()
            .Select(entry => entry.Name)
            .Where(name => name.StartsWith(MessagePrefix, StringComparison.Ordinal)
                && Placeholder.IsMatch(name))
            .Select(name => new Template(name))
            .OrderByDescending(template => template.LiteralLength)
            .ToArray());

    private sealed class Template
    {
        public Template(string name)
        {
            Name = name;
            var value = name[MessagePrefix.Length..];
            var pattern = new StringBuilder("^");
            var start = 0;
            // Literal stretches are escaped and each placeholder becomes a lazy named group aN.
            // ArgumentCount is the highest index plus one, so a key using only {2} expects three
            // arguments.
            foreach (Match match in Placeholder.Matches(value))
            {
                pattern.Append(Regex.Escape(value[start..match.Index]));
                var argument = int.Parse(match.Groups[1].Value);
                pattern.Append("(?<a").Append(argument).Append(">.+?)");
                ArgumentCount = Math.Max(ArgumentCount, argument + 1);
                // Counts only literal characters, which sets the template's priority.
                LiteralLength += match.Index - start;
                start = match.Index + match.Length;
            }

            pattern.Append(Regex.Escape(value[start..])).Append('$');
            LiteralLength += value.Length - start;
            // The ^ and $ anchors require the whole line body to match.
            Pattern = new Regex(pattern.ToString(), RegexOptions.CultureInvariant);
        }

        public string Name { get; }
        public Regex Pattern { get; }
        public int ArgumentCount { get; }
        public int LiteralLength { get; }
    }
}
