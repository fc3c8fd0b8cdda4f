/*
 * Decides which three-letter currency codes are accepted and builds per-culture number formats for
 * amounts in them. A code passes Normalize if it is in the fixed Common list or is the currency of
 * any region in the runtime's culture data, which a lazily built map groups by currency.
 * CurrencyFormat takes a cached symbol and digit count per language and code, worked out by
 * Resolve from that map, and applies them to a copy of the culture's own format.
 */
using System.Collections.Concurrent;
using System.Globalization;

namespace ValmeRex.Services;

/// <summary>Currency codes the clinic can use, and how amounts in them are displayed.</summary>
public static class ClinicCurrencies
{
    public static IReadOnlyList<string> Common { get; } =
    [
        "EGP", "SAR", "AED", "KWD", "QAR", "BHD", "OMR", "JOD", "IQD", "LBP",
        "SYP", "LYD", "TND", "DZD", "MAD", "SDG", "YER", "TRY", "USD", "EUR", "GBP",
    ];

    /// <summary>
    /// Returns the trimmed upper-case code, or null for null, blank, wrong-length or unknown input;
    /// for example " usd " gives "USD" and "US" gives null. Codes in Common pass even when no
    /// region uses them.
    /// </summary>
    public static string? Normalize(string? code)
    {
        var normalized = code?.Trim().ToUpperInvariant();
        return normalized is { Length: 3 } &&
               (Common.Contains(normalized) || Regions.Value.ContainsKey(normalized))
            ? normalized
            : null;
    }

    public static NumberFormatInfo? CurrencyFormat(string? currencyCode, CultureInfo culture)
    {
        var code = Normalize(currencyCode);
        if (code is null)
        {
            return null;
        }

        // The cache key holds the two-letter language rather than the full culture, so cultures
        // sharing a language also share one symbol and digit count.
        var display = Displays.GetOrAdd(
            (culture.TwoLetterISOLanguageName, code),
            key => Resolve(key.Item1, key.Item2));
        // The clone is a writable copy, so the culture's own shared format stays unchanged.
        var format = (NumberFormatInfo)culture.NumberFormat.Clone();
        format.CurrencySymbol = display.Symbol;
        format.CurrencyDecimalDigits = display.DecimalDigits;

        // A three-letter code used as the symbol is separated from the number
        // by a space, keeping the culture's grouping and decimal separators.
        if (display.IsIsoCode && !culture.TextInfo.IsRightToLeft)
        {
            format.CurrencyPositivePattern = 2; // symbol n
            format.CurrencyNegativePattern = 12; // symbol -n
        }

        return format;
    }

    /// <summary>
    /// Looks up by exact, case-sensitive code, so "usd" finds nothing; an unknown code gives an
    /// empty list rather than null.
    /// </summary>
    public static IReadOnlyList<CurrencyRegion> RegionsUsing(string code) =>
        Regions.Value.TryGetValue(code, out var regions) ? regions : [];

    private sealed record CurrencyDisplay(string Symbol, int DecimalDigits, bool IsIsoCode);

    private static readonly Lazy<IReadOnlyDictionary<string, IReadOnlyList<CurrencyRegion>>> Regions = new(() =>
        CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(culture => (Culture: culture, Region: TryGetRegion(culture)))
            .Where(item => item.Region is not null)
            .GroupBy(item => item.Region!.ISOCurrencySymbol, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyList<CurrencyRegion>)group
                    .Select(item => new CurrencyRegion(item.Culture, item.Region!))
                    .ToList(),
                StringComparer.Ordinal));

    private static readonly ConcurrentDictionary<(string Language, string Code), CurrencyDisplay> Displays = new();

    private static CurrencyDisplay Resolve(string language, string code)
    {
        var regions = RegionsUsing(code);
        var languageRegion = regions.FirstOrDefault(r => r.Culture.TwoLetterISOLanguageName == language);
        var region = languageRegion ?? regions.FirstOrDefault();
        var digits = region?.Culture.NumberFormat.CurrencyDecimalDigits ?? 2;
        // Only a culture in the requested language lends its own symbol. Otherwise the code itself
        // becomes the symbol, with the first region's digit count, or 2 when no region uses the
        // code.
        return languageRegion is { Culture.NumberFormat.CurrencySymbol: var symbol }
            ? new CurrencyDisplay(symbol, digits, false)
            : new CurrencyDisplay(code, digits, true);
    }

    /// <summary>
    /// A culture whose name gives no region throws here and is left out of the map.
    /// </summary>
    private static RegionInfo? TryGetRegion(CultureInfo culture)
    {
        try { return new RegionInfo(culture.Name); }
        catch (ArgumentException) { return null; }
    }
}

/// <summary>A culture and the region whose currency it uses.</summary>
public sealed record CurrencyRegion(CultureInfo Culture, RegionInfo Region);
