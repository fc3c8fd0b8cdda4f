using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>
/// Mirrors MudBlazor end menus in right-to-left layouts.
/// </summary>
public static class EndMenuOrigin
{
    /// <summary>The anchor corner of an end-aligned menu.</summary>
    public static Origin Anchor(bool rightToLeft) =>
        rightToLeft ? Origin.BottomLeft : Origin.BottomRight;

    /// <summary>The transform origin of an end-aligned menu.</summary>
    public static Origin Transform(bool rightToLeft) =>
        rightToLeft ? Origin.TopLeft : Origin.TopRight;
}
