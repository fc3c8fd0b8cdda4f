using Microsoft.AspNetCore.Components;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// Status chip: an optional dot and icon ahead of a label. Tone and size
/// classes are closed, so color and metrics stay consistent across every
/// status chip in the application.
/// </summary>
public partial class StatusPill
{
    /// <summary>
    /// Any tone not listed, including out-of-range casts, falls back to "neutral", so the modifier
    /// class is always one of seven known names and never built from arbitrary input.
    /// </summary>
    private string ToneClass => Tone switch
    {
        StatusTone.Brand => "brand",
        StatusTone.Success => "success",
        StatusTone.Warning => "warning",
        StatusTone.Danger => "danger",
        StatusTone.Info => "info",
        StatusTone.Muted => "muted",
        _ => "neutral",
    };

    /// <summary>Visible status label.</summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>Semantic tone.</summary>
    [Parameter]
    public StatusTone Tone { get; set; }

    /// <summary>Visual size.</summary>
    [Parameter]
    public StatusSize PillSize { get; set; }

    /// <summary>Render the colored status dot ahead of the label.</summary>
    [Parameter]
    public bool Dot { get; set; } = true;

    /// <summary>Optional leading icon; hidden when null or whitespace.</summary>
    [Parameter]
    public string? Icon { get; set; }

    /// <summary>Additional consumer CSS classes.</summary>
    [Parameter]
    public string? CssClass { get; set; }
}
