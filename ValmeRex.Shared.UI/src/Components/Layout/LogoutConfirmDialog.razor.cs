/*
 * Asks the user to confirm signing out inside a MudBlazor dialog. The message and both button
 * labels come from the localizer. Cancel cancels the cascaded dialog instance, while Sign out
 * closes it with DialogResult.Ok(true), which the code that opened the dialog reads from its
 * result. The component needs to be opened as a dialog so that MudDialog is cascaded; otherwise
 * that property stays null and both buttons fail.
 */
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout
{
    public class LogoutConfirmDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by the dialog host that shows this component, and used only by the two button
        /// handlers.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(4, L["LogoutConfirmMessage"].Value);
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(5, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(6);
                actions.AddComponentParameter(7, "Variant", Variant.Text);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the click handler runs.
                actions.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(9, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(10, L["Cancel"].Value);
                }));
                actions.CloseComponent();
                // Literal whitespace between the buttons, kept in the render tree as markup.
                actions.AddMarkupContent(11, "\r\n        ");

                actions.OpenComponent<MudButton>(12);
                actions.AddComponentParameter(13, "Color", Color.Error);
                actions.AddComponentParameter(14, "Variant", Variant.Filled);
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                actions.AddAttribute(16, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(17, L["SignOut"].Value);
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// Closing with Ok(true) gives the opener a non-canceled result, while Cancel gives a
        /// canceled one; the opener tells a confirmed sign-out from a dismissal by that difference.
        /// </summary>
        private void Confirm() => MudDialog.Close(DialogResult.Ok(true));
    }
}
