/*
 * Renders a placeholder block: an avatar that holds an icon, a title, an optional subtitle and an
 * optional action area, all inside one div whose class list starts with "empty-state".
 * BuildRenderTree reads the parameters straight into the render tree, so any parameter change
 * redraws the whole block. The title falls back to a localized string when Title is empty. The
 * subtitle and action wrappers are emitted only when their inputs are present.
 */
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout
{
    public class EmptyState : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Class is appended after a space, so the default empty Class gives "empty-state "
            // with a trailing space, which a class attribute ignores.
            builder.AddAttribute(1, "class", "empty-state " + Class);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "empty-state__icon");
            builder.OpenComponent<MudAvatar>(4);
            builder.AddComponentParameter(5, "Size", Size.Large);
            builder.AddComponentParameter(6, "Class", "empty-state__avatar");
            // The icon goes in as a RenderFragment so MudAvatar draws it as its child; the nested
            // builder continues the fixed sequence numbers (8 to 10) so the diff can match frames
            // between renders.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(avatar =>
            {
                avatar.OpenComponent<MudIcon>(8);
                avatar.AddComponentParameter(9, "Icon", Icon);
                avatar.AddComponentParameter(10, "Size", Size.Large);
                avatar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n    ");

            builder.OpenComponent<MudText>(12);
            builder.AddComponentParameter(13, "Typo", Typo.h6);
            builder.AddComponentParameter(14, "Class", "empty-state__title");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(16, DisplayTitle);
            }));
            builder.CloseComponent();

            // A null or empty Subtitle emits no MudText at all, so no empty element is left in the
            // layout.
            if (!string.IsNullOrEmpty(Subtitle))
            {
                builder.OpenComponent<MudText>(17);
                builder.AddComponentParameter(18, "Typo", Typo.body2);
                builder.AddComponentParameter(19, "Class", "empty-state__subtitle");
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(subtitle =>
                {
                    subtitle.AddContent(21, Subtitle);
                }));
                builder.CloseComponent();
            }

            // ActionContent has no default, so this wrapper div appears only when the caller
            // passes a fragment.
            if (ActionContent != null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "empty-state__action");
                builder.AddContent(24, ActionContent);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        [Parameter]
        public RenderFragment ActionContent { get; set; }

        [Inject]
        private IStringLocalizer<AppStrings> L { get; set; } = null!;

        /// <summary>
        /// For example, Title "" renders the "NothingHereYet" localized text, while Title "No
        /// records" renders "No records" as given.
        /// </summary>
        private string DisplayTitle =>
            !string.IsNullOrEmpty(Title) ? Title : L["NothingHereYet"];

        /// <summary>
        /// The default value is SVG path markup that goes to MudIcon's Icon parameter; callers
        /// replace it with their own markup.
        /// </summary>
        [Parameter]
        public string Icon { get; set; } =
            "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H4.99c-1.11 0-1.98.89-1.98 2L3 19c0 1.1.88 2 1.99 2H19c1.1 0 2-.9 2-2V5c0-1.11-.9-2-2-2zm0 12h-4c0 1.66-1.35 3-3 3s-3-1.34-3-3H4.99V5H19v10z\"/>";
        [Parameter]
        public string Title { get; set; } = "";
        [Parameter]
        public string Subtitle { get; set; } = "";
        [Parameter]
        public string Class { get; set; } = "";
    }
}
