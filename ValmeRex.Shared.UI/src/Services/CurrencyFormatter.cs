using ValmeRex.Services;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Formats money in the current clinic's currency, using the currency format that
/// matches it for the current UI culture.
/// </summary>
public sealed class CurrencyFormatter
{
    private readonly AppSessionState _session;
    private readonly CultureState _cultureState;

    public CurrencyFormatter(AppSessionState session, CultureState cultureState)
    {
        _session = session;
        _cultureState = cultureState;
    }

    /// <summary>The clinic's normalized currency code.</summary>
    public string CurrencyCode => ClinicCurrencies.Normalize(_session.ClinicProfile?.CurrencyCode);

    /// <summary>The currency symbol for the current clinic currency and UI culture, or
    /// an empty string when no format is known.</summary>
    public string Symbol => ClinicCurrencies.CurrencyFormat(CurrencyCode, _cultureState.GetCurrentCulture())?.CurrencySymbol
        ?? string.Empty;

    public string Format(decimal amount) => Format(amount, CurrencyCode, _cultureState.GetCurrentCulture());

    public string Format(decimal? amount) => amount is { } value ? Format(value) : string.Empty;

    /// <summary>
    /// An explicit double-to-decimal cast throws OverflowException for NaN, infinity or values
    /// outside the decimal range.
    /// </summary>
    public string Format(double amount) => Format((decimal)amount);

    /// <summary>
    /// Stand-alone formatter for callers that know the currency code and culture
    /// themselves.
    /// </summary>
    public static string Format(decimal amount, string? currencyCode, System.Globalization.CultureInfo culture)
    {
        var format = ClinicCurrencies.CurrencyFormat(currencyCode, culture);
        // With no known currency format, the amount is shown as a plain two-decimal number with no
        // symbol. For example, 1234.5 in en-US becomes "1,234.50".
        return format is null ? amount.ToString("N2", culture) : amount.ToString("C", format);
    }

    /// <summary>
    /// Friendly name for a code ("Egyptian Pound (EGP)"), using the native name of a
    /// region that speaks the UI language, else the English name of the first region.
    /// </summary>
    public string DisplayName(string code)
    {
        var language = _cultureState.GetCurrentCulture().TwoLetterISOLanguageName;
        var regions = ClinicCurrencies.RegionsUsing(code);
        // Only the language is matched, so UI culture "ar" picks the first Arabic-speaking region
        // that uses the code, in the order RegionsUsing returns.
        var region = regions.FirstOrDefault(r => r.Culture.TwoLetterISOLanguageName == language);
        return region is not null
            ? $"{region.Region.CurrencyNativeName} ({code})"
            : regions.Count > 0 ? $"{regions[0].Region.CurrencyEnglishName} ({code})" : code;
    }
}
