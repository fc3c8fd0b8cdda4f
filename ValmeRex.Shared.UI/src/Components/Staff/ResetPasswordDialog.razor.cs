/*
 * Dialog that sets a new password for the given user on someone else's behalf. The text field
 * writes into _newPassword on every keystroke, which also enables or disables the reset button.
 * Reset sends the user ID, the new password and the acting session user's ID to the auth service.
 * On success it closes the dialog with an Ok(true) result. On failure or exception it stores a
 * localized message in _error, which the next render shows as an alert. Cancel closes the dialog
 * without a result.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Staff;

public class ResetPasswordDialog : ComponentBase
{
    /// <summary>
    /// SVG markup passed directly as the MudIcon Icon value in the title.
    /// </summary>
    private const string KeyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12.65 10C11.83 7.67 9.61 6 7 6c-3.31 0-6 2.69-6 6s2.69 6 6 6c2.61 0 4.83-1.67 5.65-4H17v4h4v-4h2v-4H12.65zM7 14c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2z\"/>";

    [Inject] private AppSessionState Session { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;
    /// <summary>
    /// Supplied as a cascading value by the surrounding dialog host. Close and Cancel both go
    /// through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Marked editor-required: the body reads its DisplayName and Reset reads its Id without any
    /// null check.
    /// </summary>
    [Parameter, EditorRequired] public UserDto User { get; set; } = default!;

    private string _newPassword = string.Empty;
    /// <summary>
    /// Null means no alert is rendered. Any non-null text shows as an error alert under the field.
    /// </summary>
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIcon>(5);
                content.AddComponentParameter(6, "Icon", KeyIcon);
                content.AddComponentParameter(7, "Class", "me-2");
                content.CloseComponent();
                content.AddContent(9, L["ResetPassword"].Value);
            }));
            title.CloseComponent();
        }));
        builder.AddAttribute(10, "DialogContent", (RenderFragment)(body =>
        {
            body.OpenComponent<MudText>(11);
            body.AddComponentParameter(12, "Class", "mb-4");
            body.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(14, L["ResetPasswordFor"].Value);
                content.AddContent(15, ": ");
                content.OpenElement(16, "strong");
                content.AddContent(17, User.DisplayName);
                content.CloseElement();
            }));
            body.CloseComponent();

            body.OpenComponent<MudTextField<string>>(19);
            body.AddComponentParameter(20, "AutoFocus", true);
            body.AddComponentParameter(21, "Label", L["NewPassword"].Value);
            body.AddComponentParameter(22, "InputType", InputType.Password);
            body.AddComponentParameter(23, "Required", true);
            body.AddComponentParameter(24, "RequiredError", L["Required"].Value);
            body.AddComponentParameter(25, "Variant", Variant.Outlined);
            // Immediate makes ValueChanged fire per keystroke rather than on blur, so the reset
            // button's Disabled state follows the text as it is typed.
            body.AddComponentParameter(26, "Immediate", true);
            body.AddComponentParameter(27, "Value", _newPassword);
            // The callback is created with this component as receiver, so each change re-renders
            // the dialog and re-evaluates the button's Disabled condition.
            body.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newPassword = value));
            body.CloseComponent();

            if (_error != null)
            {
                body.OpenComponent<MudAlert>(29);
                body.AddComponentParameter(30, "Severity", Severity.Error);
                body.AddComponentParameter(31, "Dense", true);
                body.AddComponentParameter(32, "Class", "mt-4");
                body.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddContent(34, _error)));
                body.CloseComponent();
            }
        }));
        builder.AddAttribute(35, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(36);
            actions.AddComponentParameter(37, "Variant", Variant.Text);
            actions.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, L["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(42);
            actions.AddComponentParameter(43, "Color", Color.Warning);
            actions.AddComponentParameter(44, "Variant", Variant.Filled);
            actions.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            // Empty or whitespace-only input keeps the button disabled, so Reset is only reachable
            // with some non-blank text.
            actions.AddComponentParameter(46, "Disabled", string.IsNullOrWhiteSpace(_newPassword));
            actions.AddAttribute(47, "ChildContent", (RenderFragment)(content => content.AddContent(48, L["ResetPassword"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs as an EventCallback on this component, so the dialog re-renders after it completes and
    /// shows any _error set here without an explicit StateHasChanged.
    /// </summary>
    private async Task Reset()
    {
        try
        {
            // With no current session user, Guid.Empty is sent as the acting user's ID.
            var success = await AuthService.ResetPasswordAsync(User.Id, _newPassword, Session.CurrentUser?.Id ?? Guid.Empty);
            if (success)
            {
                // The Ok(true) result lets the caller awaiting the dialog tell a successful reset
                // apart from a cancel.
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            // A false return produces a generic localized message. It replaces any earlier error.
            _error = L["FailedToResetPassword"];
        }
        catch (Exception ex)
        {
            // Exceptions are caught here rather than escaping the click handler, and the exception
            // text is inserted into the localized template as its argument.
            _error = L["ErrorWithDetails", ex.Message];
        }
    }
}
