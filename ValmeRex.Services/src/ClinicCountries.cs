/*
 * Maps supported two-letter country codes to telephone calling codes, to default IANA-style
 * time-zone IDs and to localized display names. Both tables match keys case-insensitively.
 * Normalize accepts only codes found in the calling-code table, so that table decides which
 * countries count as supported. Common lists the same codes in display order and feeds the
 * time-zone list.
 */
using System.Globalization;

namespace ValmeRex.Services;

public static class ClinicCountries
{
    private static readonly Dictionary<string, string> CallingCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EG"] = "20", ["SA"] = "966", ["AE"] = "971", ["KW"] = "965",
        ["QA"] = "974", ["BH"] = "973", ["OM"] = "968", ["JO"] = "962",
        ["IQ"] = "964", ["LB"] = "961", ["PS"] = "970", ["SY"] = "963",
        ["LY"] = "218", ["TN"] = "216", ["DZ"] = "213", ["MA"] = "212",
        ["SD"] = "249", ["YE"] = "967", ["TR"] = "90",
        ["US"] = "1", ["CA"] = "1", ["GB"] = "44", ["FR"] = "33",
        ["DE"] = "49", ["IT"] = "39", ["ES"] = "34", ["IN"] = "91", ["PK"] = "92",
    };

    private static readonly Dictionary<string, string> TimeZones = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EG"] = "Africa/Cairo", ["SA"] = "Asia/Riyadh", ["AE"] = "Asia/Dubai",
        ["KW"] = "Asia/Kuwait", ["QA"] = "Asia/Qatar", ["BH"] = "Asia/Bahrain",
        ["OM"] = "Asia/Muscat", ["JO"] = "Asia/Amman", ["IQ"] = "Asia/Baghdad",
        ["LB"] = "Asia/Beirut", ["PS"] = "Asia/Gaza", ["SY"] = "Asia/Damascus",
        ["LY"] = "Africa/Tripoli", ["TN"] = "Africa/Tunis", ["DZ"] = "Africa/Algiers",
        ["MA"] = "Africa/Casablanca", ["SD"] = "Africa/Khartoum", ["YE"] = "Asia/Aden",
        ["TR"] = "Europe/Istanbul", ["US"] = "America/New_York", ["CA"] = "America/Toronto",
        ["GB"] = "Europe/London", ["FR"] = "Europe/Paris", ["DE"] = "Europe/Berlin",
        ["IT"] = "Europe/Rome", ["ES"] = "Europe/Madrid", ["IN"] = "Asia/Kolkata",
        ["PK"] = "Asia/Karachi",
    };

    /// <summary>
    /// Every code here must also be a TimeZones key, because CommonTimeZones indexes that table
    /// directly and would throw otherwise.
    /// </summary>
    public static IReadOnlyList<string> Common { get; } =
    [
        "EG", "SA", "AE", "KW", "QA", "BH", "OM", "JO", "IQ", "LB", "PS", "SY", "LY", "TN",
        "DZ", "MA", "SD", "YE", "TR", "US", "CA", "GB", "FR", "DE", "IT", "ES", "IN", "PK",
    ];

    /// <summary>
    /// A new list is built on every read.
    /// </summary>
    public static IReadOnlyList<string> CommonTimeZones =>
        Common.Select(country => TimeZones[country]).Distinct().ToList();

    /// <summary>
    /// Trims the code but does not check its length; a null or unknown code gives null.
    /// </summary>
    public static string? DefaultTimeZone(string? countryCode) =>
        countryCode is not null && TimeZones.TryGetValue(countryCode.Trim(), out var zone) ? zone : null;

    public static string? Normalize(string? code)
    {
        var normalized = code?.Trim().ToUpperInvariant();
        // For example, " eg " becomes "EG" and is kept, while "EGY" or "XX" gives null.
        return normalized is { Length: 2 } && CallingCodes.ContainsKey(normalized) ? normalized : null;
    }

    public static string? CallingCode(string? countryCode) =>
        countryCode is not null && CallingCodes.TryGetValue(countryCode.Trim(), out var code) ? code : null;

    public static string DisplayName(string countryCode, CultureInfo culture)
    {
        try
        {
            // Looks for a specific culture in the caller's language for this region, such as ar-EG
            // for Arabic and EG, so that the region name comes out in that language; if none
            // exists, it falls back to the English name.
            var exact = CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(c =>
                c.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName &&
                c.Name.EndsWith("-" + countryCode, StringComparison.OrdinalIgnoreCase));
            return exact is not null ? new RegionInfo(exact.Name).NativeName : new RegionInfo(countryCode).EnglishName;
        }
        catch (ArgumentException)
        {
            // RegionInfo throws ArgumentException for a region it does not know, and then the raw
            // code is shown instead.
            return countryCode;
        }
    }
}
