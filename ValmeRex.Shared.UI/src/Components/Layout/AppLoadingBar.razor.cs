/*
 * Renders one empty div styled as a loading bar, exposed to assistive technology as a busy
 * progressbar labelled with the localized "Loading" string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Layout;

public class AppLoadingBar : ComponentBase
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "app-loading-bar");
        __builder.AddAttribute(2, "role", "progressbar");
        __builder.AddAttribute(3, "aria-busy", "true");
        __builder.AddAttribute(4, "aria-label", (string)L["Loading"]);
        __builder.CloseElement();
    }
}
