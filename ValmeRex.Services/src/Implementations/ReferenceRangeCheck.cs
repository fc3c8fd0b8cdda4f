/*
 * Classifies a numeric result against a reference range given as text. Flag tries to read the
 * range first as a closed interval and then as a one-sided bound. Both the value and the range
 * pass through Normalize, so Arabic-Indic digits are read as ASCII digits.
 */
using System.Linq;

namespace ValmeRex.Services.Implementations;

public static partial class ReferenceRangeCheck
{
    public const string High = "H";
    public const string Low = "L";

    /// <summary>
    /// Returns Low, High or an empty string when the value is within range, and null when the value
    /// or range cannot be parsed. For example, "6" against "3.5-5.0" gives High. Interval limits
    /// are inclusive, but "&lt;5" flags 5 as High.
    /// </summary>
    public static string? Flag(string? value, string? range) =>
        TryNumber(value, out var number) && !string.IsNullOrWhiteSpace(range) &&
        Normalize(range) is var normalized &&
        IntervalPattern().Match(normalized) is { Success: true } interval &&
        TryNumber(interval.Groups[1].Value, out var low) &&
        TryNumber(interval.Groups[2].Value, out var high)
            ? number < low ? Low : number > high ? High : string.Empty
            : TryNumber(value, out number) && !string.IsNullOrWhiteSpace(range) &&
              Normalize(range) is var simple &&
              BoundPattern().Match(simple) is { Success: true } bound &&
              TryNumber(bound.Groups[2].Value, out var boundValue)
                ? bound.Groups[1].Value switch { "<" => number < boundValue ? string.Empty : High, "≤" or "<=" => number <= boundValue ? string.Empty : High, ">" => number > boundValue ? string.Empty : Low, _ => number >= boundValue ? string.Empty : Low }
                : null;

    /// <summary>
    /// Accepts only an optional minus, digits and one decimal point, parsed with the invariant
    /// culture; thousands separators, a leading plus and exponents fail.
    /// </summary>
    private static bool TryNumber(string? text, out decimal number)
    {
        number = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        var normalized = Normalize(text);
        return NumberPattern().IsMatch(normalized) &&
            decimal.TryParse(normalized, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out number);
    }

    /// <summary>
    /// Maps both Arabic-Indic digit blocks and the Arabic decimal separator to their ASCII forms,
    /// so "٣٫٥" reads as 3.5.
    /// </summary>
    private static string Normalize(string text) => new(text.Trim().Select(c => c is >= '٠' and <= '٩' ? (char)('0' + (c - '٠')) : c is >= '۰' and <= '۹' ? (char)('0' + (c - '۰')) : c == '٫' ? '.' : c).ToArray());

    [System.Text.RegularExpressions.GeneratedRegex(@"^-?\d+(\.\d+)?$")]
    private static partial System.Text.RegularExpressions.Regex NumberPattern();

    [System.Text.RegularExpressions.GeneratedRegex(@"^(-?\d+(?:\.\d+)?)\s*[-–—]\s*(-?\d+(?:\.\d+)?)$")]
    private static partial System.Text.RegularExpressions.Regex IntervalPattern();

    /// <summary>
    /// The switch in Flag has no explicit arm for "&gt;=" or "≥"; its default arm handles both.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^(<=|>=|<|>|≤|≥)\s*(-?\d+(?:\.\d+)?)$")]
    private static partial System.Text.RegularExpressions.Regex BoundPattern();
}
