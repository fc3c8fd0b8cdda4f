/*
 * Parses typed vital-sign text into numbers: both parsers first run Normalize, which folds
 * Arabic-Indic and extended Arabic-Indic digits to ASCII, and both accept blank input as success
 * with a zero value.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ValmeRex.Services;

public static partial class VitalSignInput
{
    public static bool TryParseNumber(string? text, double min, double max, out double value)
    {
        value = 0d; // empty input means "not recorded", which is always valid

        var normalized = Normalize(text);
        if (normalized.Length == 0)
            return true;

        // Only a decimal point is allowed, with no sign or exponent, so "-5" fails; for example
        // "٣٧,٥" normalizes to "37.5" and passes with min 35 and max 42.
        if (!double.TryParse(normalized, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var parsed) ||
            parsed < min || parsed > max)
        {
            return false;
        }

        value = parsed;
        return true;
    }

    public static bool TryParseBloodPressure(string? text, out double systolic, out double diastolic)
    {
        systolic = 0d;
        diastolic = 0d;

        var normalized = Normalize(text);
        if (normalized.Length == 0)
            return true;

        var match = BloodPressurePattern().Match(normalized);
        if (!match.Success)
            return false;

        var s = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        var d = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        // Rejects systolic outside 40–300, diastolic outside 20–200, and any pair whose diastolic
        // is not below systolic, such as 80/120.
        if (s < 40 || s > 300 || d < 20 || d > 200 || d >= s)
            return false;

        systolic = s;
        diastolic = d;
        return true;
    }

    private static string Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        var builder = new StringBuilder(text.Length);
        foreach (var c in text.Trim())
        {
            builder.Append(c switch
            {
                >= '٠' and <= '٩' => (char)('0' + (c - '٠')),
                >= '۰' and <= '۹' => (char)('0' + (c - '۰')),
                ',' or '٫' => '.',
                '\\' => '/',
                _ => c
            });
        }

        // Spaces are removed after mapping, so "120 / 80" becomes "120/80" and matches the
        // pattern.
        return builder.ToString().Replace(" ", string.Empty);
    }

    [GeneratedRegex(@"^(\d{2,3})/(\d{2,3})$")]
    private static partial Regex BloodPressurePattern();
}
