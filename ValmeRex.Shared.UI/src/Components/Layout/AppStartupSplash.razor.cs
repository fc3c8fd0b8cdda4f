/*
 * Renders a startup overlay: a busy progressbar container labelled with the localized "Loading"
 * string, holding a logo graphic and an empty progress div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>
/// Startup overlay showing the brand logo and an indeterminate progress line.
/// </summary>
public class AppStartupSplash : ComponentBase
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "app-startup-splash");
        __builder.AddAttribute(2, "role", "progressbar");
        __builder.AddAttribute(3, "aria-busy", "true");
        __builder.AddAttribute(4, "aria-label", (string)L["Loading"]);
        // The logo and progress markup go in as one static block. The svg is aria-hidden, so
        // screen readers hear only the container's label.
        __builder.AddMarkupContent(5, "<svg class=\"app-startup-splash__logo\" viewBox=\"-12 -12 88 88\" aria-hidden=\"true\"><path d=\"M9.5 42.5h5.5l7.5-22 9.5 14 9.5-14 6 18\" fill=\"none\" stroke=\"#ffffff\" stroke-width=\"5.4\" stroke-linecap=\"round\" stroke-linejoin=\"round\"></path><circle cx=\"52.5\" cy=\"42.5\" r=\"3.8\" fill=\"#5ee0c0\"></circle></svg>\r\n    <div class=\"app-startup-splash__progress\"></div>");
        __builder.CloseElement();
    }
}
