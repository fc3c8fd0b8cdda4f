using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// A titled block of page content - a heading row with optional actions above free content.
/// </summary>
public class Section : ComponentBase
{
    /// <summary>Section heading. Omit for an untitled grouping.</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>Small caps line above the title, for a section with its own context.</summary>
    [Parameter]
    public string? Eyebrow { get; set; }

    /// <summary>Supporting line under the title.</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Separates this section from the one above with a quiet rule instead of extra space -
    /// for stacks that must separate more clearly.
    /// </summary>
    [Parameter]
    public bool Bordered { get; set; }

    /// <summary>Trailing heading actions.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>The section's content.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Any one of these produces a heading row. With only Actions, the text block is empty but
    /// still laid out.
    /// </summary>
    private bool HasHeading =>
        !string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Eyebrow) ||
        !string.IsNullOrWhiteSpace(Description) || Actions is not null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        // False leaves a trailing space in the class list.
        builder.AddAttribute(1, "class", $"page-section {(Bordered ? "page-section--bordered" : "")}");

        if (HasHeading)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "page-section__heading");

            // Always present inside the heading, so the actions keep the trailing position even
            // without text.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "page-section__heading-text");

            if (!string.IsNullOrWhiteSpace(Eyebrow))
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "page-section__eyebrow");
                builder.AddContent(8, Eyebrow);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Title))
            {
                // Section titles are h2, one level under the page header's h1.
                builder.OpenElement(9, "h2");
                builder.AddAttribute(10, "class", "page-section__title");
                builder.AddContent(11, Title);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "page-section__description");
                builder.AddContent(14, Description);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (Actions is not null)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "page-section__actions");
                builder.AddContent(17, Actions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The body wrapper is always rendered, even with no ChildContent, so the section keeps its
        // spacing.
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "page-section__body");
        builder.AddContent(20, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
