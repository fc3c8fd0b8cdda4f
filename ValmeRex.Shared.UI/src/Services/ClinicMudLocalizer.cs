using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// MudBlazor reads its component strings (date pickers, pagination, tables) through
/// MudLocalizer. This looks those keys up in the clinic's resources as MudBlazor.* entries
/// and reports them as not found when no entry exists.
/// </summary>
public sealed class ClinicMudLocalizer : MudLocalizer
{
    private readonly IStringLocalizer<AppStrings> _strings;

    public ClinicMudLocalizer(IStringLocalizer<AppStrings> strings) => _strings = strings;

    public override LocalizedString this[string key]
    {
        get
        {
            var localized = _strings["MudBlazor." + key];
            // A missing entry comes back as the bare key flagged as not found. A found entry is
            // returned under the key without the MudBlazor. prefix.
            return localized.ResourceNotFound ? new LocalizedString(key, key, resourceNotFound: true) : new LocalizedString(key, localized.Value);
        }
    }

    public override LocalizedString this[string key, params object[] arguments]
    {
        get
        {
            // The arguments are formatted by the clinic localizer against the prefixed key.
            var localized = _strings["MudBlazor." + key, arguments];
            return localized.ResourceNotFound ? new LocalizedString(key, key, resourceNotFound: true) : new LocalizedString(key, localized.Value);
        }
    }
}
