using Microsoft.AspNetCore.Components;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// Page toolbar with optional search, filter and action slots; actions are
/// pushed to the end by a spacer.
/// </summary>
public partial class Toolbar
{
    /// <summary>Search slot.</summary>
    [Parameter]
    public RenderFragment? Search { get; set; }

    /// <summary>Filter slot.</summary>
    [Parameter]
    public RenderFragment? Filters { get; set; }

    /// <summary>Action slot, rendered at the end.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>Additional consumer CSS classes.</summary>
    [Parameter]
    public string? CssClass { get; set; }
}
