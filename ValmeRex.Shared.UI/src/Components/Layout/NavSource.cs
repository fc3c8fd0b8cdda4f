namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>One leaf in the navigation graph.</summary>
/// <param name="Href">Target route.</param>
/// <param name="When">Visibility predicate; null means always visible.</param>
public sealed record NavItem(
    string Href,
    string Icon,
    string LabelKey,
    Func<INavContext, bool>? When = null);

/// <summary>A titled group of nav leaves.</summary>
/// <param name="TitleKey">Section heading (resource key).</param>
/// <param name="Section">Navigation section the group belongs to.</param>
/// <param name="When">Visibility predicate; null means always visible.</param>
/// <param name="Items">The leaves, in display order.</param>
public sealed record NavGroup(
    string TitleKey,
    string Icon,
    NavSection Section,
    Func<INavContext, bool>? When,
    IReadOnlyList<NavItem> Items);
