namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>The part of the navigation menu a <see cref="NavGroup"/> is listed in.</summary>
public enum NavSection
{
    /// <summary>Day-to-day clinic work.</summary>
    Main,

    /// <summary>Staff, analytics and clinic administration.</summary>
    Administration
}
