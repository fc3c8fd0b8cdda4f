using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// Which way a metric is moving. Carries direction only - red/green judgement belongs to the
/// host, because whether "Up" is good depends on the number (overdue visits, cancellations).
/// Down is a direction, not a verdict.
/// </summary>
public enum MetricTrend
{
    /// <summary>
    /// Neutral is the default and means no direction is given. Flat means the value held steady and
    /// gets its own icon and class.
    /// </summary>
    Neutral,
    Up,
    Down,
    Flat,
    /// <summary>Something waits on the user (e.g. pending bookings); styled as neutral.</summary>
    Warning
}

/// <summary>
/// A single statistic tile for dashboards: a label, a large value, an optional status icon,
/// a directional delta and a supporting line.
/// </summary>
public class MetricCard : ComponentBase
{
    /// <summary>The measured quantity. Required - a tile without a label is decoration.</summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>The number itself, already formatted by the host. Always rendered left-to-right.</summary>
    [Parameter, EditorRequired]
    public string Value { get; set; } = string.Empty;

    /// <summary>Status icon shown on the tile (<c>Icons.Material.Filled.*</c>).</summary>
    [Parameter]
    public string? Icon { get; set; }

    /// <summary>The change, already formatted with its caller's sign (e.g. "4" or "−2%").</summary>
    [Parameter]
    public string? Delta { get; set; }

    /// <summary>Direction of <see cref="Delta"/>.</summary>
    [Parameter]
    public MetricTrend Trend { get; set; } = MetricTrend.Neutral;

    /// <summary>Supporting line under the value ("vs. last week").</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Promotes the tile to its highlighted style - reserve it for one standout stat a page.
    /// </summary>
    [Parameter]
    public bool Highlight { get; set; }

    /// <summary>Additional CSS class on the root element.</summary>
    [Parameter]
    public string? CssClass { get; set; }

    /// <summary>
    /// Any value outside Up, Down and Flat, including undefined enum values, falls back to the
    /// neutral class.
    /// </summary>
    private string TrendCss => Trend switch
    {
        MetricTrend.Up => "metric-card__delta--up",
        MetricTrend.Down => "metric-card__delta--down",
        MetricTrend.Flat => "metric-card__delta--flat",
        _ => "metric-card__delta--neutral"
    };

    /// <summary>
    /// Used only beside a non-blank Delta. The default arm covers Neutral and any undefined value.
    /// </summary>
    private string TrendIcon => Trend switch
    {
        MetricTrend.Up => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 6l2.29 2.29-4.88 4.88-4-4L2 16.59 3.41 18l6-6 4 4 6.3-6.29L22 12V6z\"/>",
        MetricTrend.Down => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 18l2.29-2.29-4.88-4.88-4 4L2 7.41 3.41 6l6 6 4-4 6.3 6.29L22 12v6z\"/>",
        MetricTrend.Flat => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22 12l-4-4v3H3v2h15v3z\"/>",
        _ => "<g><rect fill=\"none\" fill-rule=\"evenodd\" height=\"24\" width=\"24\"/><rect fill-rule=\"evenodd\" height=\"2\" width=\"16\" x=\"4\" y=\"11\"/></g>"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A false Highlight or a null CssClass leaves only extra spaces in the class list.
        builder.AddAttribute(1, "class", $"metric-card {(Highlight ? "metric-card--highlight" : "")} {CssClass}");

        // The icon is decorative and hidden from assistive tech, because the label carries the
        // meaning.
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "metric-card__icon");
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.OpenComponent<MudIcon>(5);
            builder.AddComponentParameter(6, "Icon", Icon);
            builder.AddComponentParameter(7, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "metric-card__label");
        builder.AddContent(10, Label);
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "metric-card__value ds-tabular");
        // Isolates the value as left-to-right, so signs, percent marks and digits keep their order
        // on RTL pages.
        builder.OpenElement(14, "bdi");
        builder.AddAttribute(15, "dir", "ltr");
        builder.AddContent(16, Value);
        builder.CloseElement();
        builder.CloseElement();

        // A footer needs text. A Trend without a Delta renders nothing.
        if (!string.IsNullOrWhiteSpace(Delta) || !string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "metric-card__footer");

            if (!string.IsNullOrWhiteSpace(Delta))
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", $"metric-card__delta {TrendCss} ds-tabular");
                builder.OpenComponent<MudIcon>(21);
                builder.AddComponentParameter(22, "Icon", TrendIcon);
                builder.AddComponentParameter(23, "Size", Size.Small);
                builder.CloseComponent();
                builder.AddContent(24, " ");
                builder.AddContent(25, Delta);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "metric-card__description");
                builder.AddContent(28, Description);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
