/*
 * Renders a placeholder list to show while content loads, built directly in BuildRenderTree. Each
 * of Rows rows gets an optional avatar block, a column with one primary line and an optional
 * secondary line, and an optional action block. Line widths come from two fixed tables chosen by
 * row index, so neighbouring rows differ. The container is marked aria-busy and labelled with the
 * localized "Loading" string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Layout;

public class SkeletonLoader : ComponentBase
{
    /// <summary>
    /// Both tables hold five entries, so the widths repeat every five rows.
    /// </summary>
    private static readonly string[] _primaryWidths = ["72%", "85%", "64%", "78%", "91%"];
    private static readonly string[] _secondaryWidths = ["48%", "55%", "38%", "62%", "44%"];

    [Parameter]
    public int Rows { get; set; } = 5;

    [Parameter]
    public bool ShowAvatar { get; set; }

    [Parameter]
    public bool ShowSecondaryLine { get; set; } = true;

    [Parameter]
    public bool ShowAction { get; set; }

    [Parameter]
    public string Class { get; set; } = "";

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With an empty Class, the attribute ends in a trailing space.
        builder.AddAttribute(1, "class", "skeleton-loader " + Class);
        builder.AddAttribute(2, "aria-busy", "true");
        builder.AddAttribute(3, "aria-label", L["Loading"].Value);

        // A Rows value of zero or less renders only the empty labelled container.
        for (var row = 0; row < Rows; row++)
        {
            // Sequence numbers stay fixed per source position across loop iterations, as Blazor's
            // diffing expects.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "skeleton-row");

            if (ShowAvatar)
            {
                builder.AddMarkupContent(6, "<div class=\"skeleton-block skeleton-avatar\"></div>");
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "skeleton-row__lines");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "skeleton-block skeleton-line skeleton-line--primary");
            builder.AddAttribute(11, "style", "width: " + GetLineWidth(row, true));
            builder.CloseElement();

            if (ShowSecondaryLine)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "skeleton-block skeleton-line skeleton-line--secondary");
                builder.AddAttribute(14, "style", "width: " + GetLineWidth(row, false));
                builder.CloseElement();
            }

            builder.CloseElement();

            if (ShowAction)
            {
                builder.AddMarkupContent(15, "<div class=\"skeleton-block skeleton-action\"></div>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private string GetLineWidth(int row, bool primary)
    {
        var widths = primary ? _primaryWidths : _secondaryWidths;
        // The modulo keeps the index in range for non-negative rows, e.g. row 7 gives index 2,
        // which is "64%" primary and "38%" secondary.
        return widths[row % widths.Length];
    }
}
