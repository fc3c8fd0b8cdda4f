/*
 * Builds and caches one read-only CultureInfo per name, adjusted for clinic display. Right-to-left
 * cultures keep their currency patterns but use invariant digits and separators. Gregorian
 * cultures get a day/month/year short date.
 */
using System.Collections.Concurrent;
using System.Globalization;

namespace ValmeRex.Services;

public static class ClinicCultures
{
    public const string English = "en";
    public const string Arabic = "ar";

    /// <summary>
    /// The cache is case-insensitive and thread-safe; under a race Create may run twice, but only
    /// one result is stored.
    /// </summary>
    public static CultureInfo Get(string name) => Cultures.GetOrAdd(name, Create);

    private static CultureInfo Create(string name)
    {
        // GetCultureInfo returns a shared read-only instance, so it is cloned before it is
        // changed.
        var culture = (CultureInfo)CultureInfo.GetCultureInfo(name).Clone();
        if (culture.TextInfo.IsRightToLeft)
        {
            var numbers = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            numbers.CurrencyPositivePattern = culture.NumberFormat.CurrencyPositivePattern;
            numbers.CurrencyNegativePattern = culture.NumberFormat.CurrencyNegativePattern;
            culture.NumberFormat = numbers;
        }
        if (culture.Calendar is GregorianCalendar)
        {
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            culture.DateTimeFormat.DateSeparator = "/";
        }
        return CultureInfo.ReadOnly(culture);
    }

    public static IReadOnlyList<string> Supported { get; } = [English, Arabic];
    private static readonly ConcurrentDictionary<string, CultureInfo> Cultures =
        new(StringComparer.OrdinalIgnoreCase);
}
