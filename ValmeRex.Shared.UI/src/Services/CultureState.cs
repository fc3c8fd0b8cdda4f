using System.Globalization;
using ValmeRex.Services;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Holder for the user's chosen UI culture. Setting it also applies the culture to the
/// .NET thread cultures (default and current, for formatting and UI resources) and
/// raises <see cref="Changed"/> when the culture actually changes.
/// </summary>
public sealed class CultureState
{
    public event Action? Changed;
    public int Version { get; private set; }
    public string CurrentCultureName { get; private set; } = CultureInfo.CurrentUICulture.Name;

    public void SetCulture(string? cultureName)
    {
        if (string.IsNullOrWhiteSpace(cultureName))
        {
            return;
        }
        var culture = ClinicCultures.Get(cultureName);
        // The culture is reapplied even when the name is unchanged, because the thread cultures
        // may have drifted. Version and Changed stay untouched so subscribers react only to real
        // changes.
        if (CurrentCultureName == culture.Name)
        {
            ApplyCulture(culture);
            return;
        }
        // The name is stored before Changed fires, so handlers calling GetCurrentCulture see the
        // new culture.
        CurrentCultureName = culture.Name;
        ApplyCulture(culture);
        Version++;
        Changed?.Invoke();
    }

    public void ApplyCurrentCulture()
    {
        if (string.IsNullOrWhiteSpace(CurrentCultureName))
        {
            return;
        }
        ApplyCulture(ClinicCultures.Get(CurrentCultureName));
    }

    public CultureInfo GetCurrentCulture() => string.IsNullOrWhiteSpace(CurrentCultureName)
        ? CultureInfo.CurrentUICulture
        : ClinicCultures.Get(CurrentCultureName);

    public bool IsRightToLeft => GetCurrentCulture().TextInfo.IsRightToLeft;

    private static void ApplyCulture(CultureInfo culture)
    {
        // The default thread cultures cover threads started later; the current cultures cover the
        // running flow.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }
}
