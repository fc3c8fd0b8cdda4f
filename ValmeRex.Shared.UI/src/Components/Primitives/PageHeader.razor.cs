using ValmeRex.Shared.UI.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// The opening band of a page: an optional eyebrow, the page title and a subtitle on the
/// leading side, action buttons on the trailing side, and an optional tab row below.
/// </summary>
public class PageHeader : ComponentBase
{
    /// <summary>The page title, rendered as the page's <c>h1</c>.</summary>
    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    /// <summary>Supporting line under the title - scope, state or context, never instructions.</summary>
    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>
    /// Small caps line above the title, for module or section context. Used only when the
    /// current page has no module heading in the navigation catalog.
    /// </summary>
    [Parameter]
    public string? Eyebrow { get; set; }

    /// <summary>Trailing actions (buttons, menus). Trailing means leading under RTL.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>Tab row, rendered as its own band under the header band.</summary>
    [Parameter]
    public RenderFragment? Tabs { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    // A page inside a module is named by that module's heading from the navigation catalog;
    // elsewhere the explicit eyebrow is shown.
    private string? ShownEyebrow =>
        NavCatalog.HeadingKeyFor(Navigation.ToBaseRelativePath(Navigation.Uri)) is { } key
            ? L[key]
            : Eyebrow;

    /// <summary>
    /// Tabs sit outside page-header__main, so they form their own full-width band below the title
    /// and actions.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "page-header");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "page-header__main");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "page-header__heading");

        // A null or empty eyebrow renders no span. A catalog heading takes precedence over the
        // Eyebrow parameter.
        if (ShownEyebrow is { Length: > 0 } eyebrow)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "page-header__eyebrow");
            builder.AddContent(8, eyebrow);
            builder.CloseElement();
        }

        // The h1 is always rendered, even for an empty Title, so every page keeps its top-level
        // heading.
        builder.OpenElement(9, "h1");
        builder.AddAttribute(10, "class", "page-header__title");
        builder.AddContent(11, Title);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "page-header__subtitle");
            builder.AddContent(14, Subtitle);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Actions share page-header__main with the heading, so they line up on the title row.
        if (Actions is not null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "page-header__actions");
            builder.AddContent(17, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (Tabs is not null)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "page-header__tabs");
            builder.AddContent(20, Tabs);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
