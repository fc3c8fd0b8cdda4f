/*
 * Renders the forgot-password page at /forgot-password inside AuthLayout, building its markup by
 * hand in BuildRenderTree. The user types an address into a MudForm, and Enter or the button calls
 * SendAsync. SendAsync trims the address and asks AccountEmailActions to request a reset in the
 * current culture. It then stores either the address the link went to or an error text. Once
 * _sentTo is set, the render replaces the form with a confirmation header. _isLoading disables the
 * field and button while a request is running, and the link back to /login shows in both states.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Auth;

/// <summary>
/// "I forgot my password" — asks for an e-mail address and requests a reset link for it.
/// </summary>
[Authorize]
[AllowAnonymous]
[Layout(typeof(AuthLayout))]
[Route("/forgot-password")]
public class ForgotPassword : ComponentBase
{
    private const string EmailIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 14H4V8l8 5 8-5v10zm-8-7L4 6h16l-8 5z\"/>";

    /// <summary>
    /// Filled by the reference capture after the first render. SubmitOnEnter reads it, and it can
    /// only run from the text field inside this form, so the form has rendered by then.
    /// </summary>
    private MudForm _form = null!;
    private string _email = string.Empty;
    /// <summary>
    /// Mirrors MudForm's validity through IsValid and IsValidChanged. It starts false, so the
    /// submit button stays disabled until the e-mail field validates.
    /// </summary>
    private bool _isValid;
    private bool _isLoading;
    /// <summary>
    /// A non-null value switches the page to the "link sent" state. Nothing clears it, so the form
    /// stays hidden for the rest of the component's life.
    /// </summary>
    private string? _sentTo;
    private string? _errorMessage;

    [Inject] private CultureState CultureState { get; set; } = default!;
    [Inject] private HostMode HostMode { get; set; } = default!;
    [Inject] private AppSessionState Session { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed literals per source position so Blazor's diff can match frames
    /// across renders. The two branches use separate ranges (18–30 and 31–79). New frames need
    /// unique numbers that keep increasing through the method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["ForgotPasswordTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "join-page");
        builder.OpenElement(6, "main");
        builder.AddAttribute(7, "class", "auth-form-panel");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "auth-form-card");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "join-page__brand");
        builder.OpenComponent<BrandMark>(12);
        builder.AddComponentParameter(13, "Class", "auth-brand-mark");
        builder.CloseComponent();
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "join-page__brand-name");
        builder.AddContent(17, L["AppTitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Chooses between the confirmation header and the header, optional error and form. Only
        // one branch renders at a time.
        if (_sentTo != null)
        {
            builder.OpenElement(18, "header");
            builder.AddAttribute(19, "class", "auth-form-card__heading");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "auth-form-card__eyebrow");
            builder.AddContent(22, L["AccountRecovery"].Value);
            builder.CloseElement();
            builder.OpenElement(24, "h2");
            builder.AddAttribute(25, "class", "auth-form-card__title");
            builder.AddContent(26, L["ResetLinkSentTitle"].Value);
            builder.CloseElement();
            builder.OpenElement(28, "p");
            builder.AddAttribute(29, "class", "auth-form-card__subtitle");
            // The indexer overload formats the localized text with the trimmed address as its
            // first argument.
            builder.AddContent(30, L["ResetLinkSent", _sentTo].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "header");
            builder.AddAttribute(32, "class", "auth-form-card__heading");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "auth-form-card__eyebrow");
            builder.AddContent(35, L["AccountRecovery"].Value);
            builder.CloseElement();
            builder.OpenElement(37, "h2");
            builder.AddAttribute(38, "class", "auth-form-card__title");
            builder.AddContent(39, L["ForgotPasswordTitle"].Value);
            builder.CloseElement();
            builder.OpenElement(41, "p");
            builder.AddAttribute(42, "class", "auth-form-card__subtitle");
            builder.AddContent(43, L["ForgotPasswordSubtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Empty and null messages both suppress the alert. SendAsync resets the message to
            // null before each attempt, so a stale error disappears on retry.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                builder.OpenComponent<MudAlert>(44);
                builder.AddComponentParameter(45, "Severity", Severity.Error);
                builder.AddComponentParameter(46, "Dense", true);
                builder.AddComponentParameter(47, "ShowCloseIcon", false);
                builder.AddAttribute(48, "ChildContent", (RenderFragment)(alert => alert.AddContent(49, _errorMessage)));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudForm>(50);
            builder.AddComponentParameter(51, "Class", "auth-form-card__form");
            builder.AddComponentParameter(52, "IsValid", _isValid);
            builder.AddComponentParameter(53, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudTextField<string>>(55);
                form.AddComponentParameter(56, "Label", L["Email"].Value);
                form.AddComponentParameter(57, "InputType", InputType.Email);
                form.AddComponentParameter(58, "Variant", Variant.Outlined);
                // With Immediate, _email updates on each keystroke rather than on blur. Pressing
                // Enter therefore validates and sends the text currently in the field.
                form.AddComponentParameter(59, "Immediate", true);
                form.AddComponentParameter(60, "Required", true);
                form.AddComponentParameter(61, "RequiredError", L["EmailRequired"].Value);
                form.AddComponentParameter(62, "MaxLength", 200);
                form.AddComponentParameter(63, "Adornment", Adornment.Start);
                form.AddComponentParameter(64, "AdornmentIcon", EmailIcon);
                form.AddComponentParameter(65, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SubmitOnEnter));
                form.AddComponentParameter(66, "Disabled", _isLoading);
                form.AddComponentParameter(67, "Value", _email);
                form.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _email = value));
                form.CloseComponent();

                form.OpenComponent<MudButton>(70);
                form.AddComponentParameter(71, "Variant", Variant.Filled);
                form.AddComponentParameter(72, "Color", Color.Primary);
                form.AddComponentParameter(73, "FullWidth", true);
                form.AddComponentParameter(74, "Class", "auth-form-card__submit");
                form.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
                // Disabled while the form is invalid or a request is running, which blocks a
                // second click during a send.
                form.AddComponentParameter(76, "Disabled", !_isValid || _isLoading);
                form.AddAttribute(77, "ChildContent", (RenderFragment)(button => button.AddContent(78, L["SendResetLink"].Value)));
                form.CloseComponent();
            }));
            // The capture is added after the component's parameters and before CloseComponent, as
            // RenderTreeBuilder requires.
            builder.AddComponentReferenceCapture(79, value => _form = (MudForm)value);
            builder.CloseComponent();
        }

        // Rendered outside the _sentTo branch, so the sign-in link appears in both states.
        builder.OpenElement(80, "p");
        builder.AddAttribute(81, "class", "auth-form-card__footer");
        builder.OpenComponent<MudLink>(82);
        builder.AddComponentParameter(83, "Href", "/login");
        builder.AddComponentParameter(84, "Class", "auth-form-card__footer-link");
        builder.AddComponentParameter(85, "Underline", Underline.None);
        builder.AddAttribute(86, "ChildContent", (RenderFragment)(link => link.AddContent(87, L["BackToSignIn"].Value)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Enter bypasses the disabled button, so this handler repeats its checks. It ignores keys
    /// while loading, runs form validation, and sends only if the form is then valid.
    /// </summary>
    private async Task SubmitOnEnter(KeyboardEventArgs e)
    {
        if (e.Key is "Enter" or "NumpadEnter" && !_isLoading)
        {
            await _form.ValidateAsync();
            if (_form.IsValid)
            {
                await SendAsync();
            }
        }
    }

    /// <summary>
    /// Called from the button or from SubmitOnEnter. The component re-renders when the awaited
    /// request yields and again when the handler finishes. That is how the loading state and the
    /// result reach the screen.
    /// </summary>
    private async Task SendAsync()
    {
        _errorMessage = null;
        _isLoading = true;

        try
        {
            string email = _email.Trim();

            // A new AccountEmailActions is built for every request from the injected provider,
            // host mode and session.
            var actions = new AccountEmailActions(Services, HostMode, Session);
            AccountEmailResponse response = await actions.RequestPasswordResetAsync(email, CultureState.CurrentCultureName);

            if (response.Success)
            {
                _sentTo = email;
            }
            else
            {
                // A reported failure is shown through the ServerMessage localizer extension, and
                // the form stays visible for another try.
                _errorMessage = L.ServerMessage(response.Message);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are caught here and turned into the localized ErrorOccurred text with the
            // exception message as its argument.
            _errorMessage = L["ErrorOccurred", ex.Message];
        }
        finally
        {
            // Resetting in finally re-enables the field and button after success, failure or an
            // exception.
            _isLoading = false;
        }
    }
}
