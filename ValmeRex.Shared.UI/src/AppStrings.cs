namespace ValmeRex.Shared.UI;

/// <summary>
/// Marker type for <c>IStringLocalizer&lt;AppStrings&gt;</c>. The strings live in AppStrings.resx
/// (and its culture files), embedded as <c>ValmeRex.Shared.UI.AppStrings.resources</c> and read by
/// <see cref="Services.AppStringsLocalizer"/>. The constants below are the keys that code names
/// with <c>nameof</c>.
/// </summary>
public sealed class AppStrings
{
    public const string EncSevere = nameof(EncSevere);
    public const string EncModerate = nameof(EncModerate);
    public const string EncMild = nameof(EncMild);
}
