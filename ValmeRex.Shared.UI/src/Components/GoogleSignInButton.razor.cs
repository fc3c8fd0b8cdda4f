/*
 * Renders a sign-in-with-Google control whose behaviour depends on the host mode. On init it turns
 * any googleError query value into a localized alert and asks the host bridge whether Google
 * sign-in is offered; when it is not, only that alert renders. Outside hybrid mode a click
 * force-loads the server's /auth/google endpoint with an escaped return URL. In hybrid mode it
 * awaits the bridge's login, applies the returned session and navigates, while _isWaiting and the
 * _waiting token source drive the spinner, the disabled button and a Cancel link that can abort
 * the wait.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValmeRex.Services;
using ValmeRex.Shared.UI.Services;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components;

public class GoogleSignInButton : ComponentBase, IDisposable
{
    /// <summary>
    /// Static SVG added through AddMarkupContent, so it is emitted verbatim as markup rather than
    /// as escaped text.
    /// </summary>
    private const string GoogleLogoMarkup =
        "<svg class=\"auth-form-card__google-logo\" viewBox=\"0 0 48 48\" aria-hidden=\"true\">"
        + "<path fill=\"#EA4335\" d=\"M24 9.5c3.54 0 6.71 1.22 9.21 3.6l6.85-6.85C35.9 2.38 30.47 0 24 0 14.62 0 6.51 5.38 2.56 13.22l7.98 6.19C12.43 13.72 17.74 9.5 24 9.5z\"></path>"
        + "<path fill=\"#4285F4\" d=\"M46.98 24.55c0-1.57-.15-3.09-.38-4.55H24v9.02h12.94c-.58 2.96-2.26 5.48-4.78 7.18l7.73 6c4.51-4.18 7.09-10.36 7.09-17.65z\"></path>"
        + "<path fill=\"#FBBC05\" d=\"M10.53 28.59c-.48-1.45-.76-2.99-.76-4.59s.27-3.14.76-4.59l-7.98-6.19C.92 16.46 0 20.12 0 24c0 3.88.92 7.54 2.56 10.78l7.97-6.19z\"></path>"
        + "<path fill=\"#34A853\" d=\"M24 48c6.48 0 11.93-2.13 15.89-5.81l-7.73-6c-2.15 1.45-4.92 2.3-8.16 2.3-6.26 0-11.57-4.22-13.47-9.91l-7.98 6.19C6.51 42.62 14.62 48 24 48z\"></path>"
        + "</svg>";

    /// <summary>
    /// Set only in OnInitializedAsync; until the bridge answers, the button stays hidden.
    /// </summary>
    private bool _available;
    private bool _isWaiting;
    private string? _errorMessage;
    /// <summary>
    /// Non-null only while a hybrid login is pending; CancelWaiting and Dispose cancel it, and
    /// ContinueWithGoogle's finally block disposes and clears it.
    /// </summary>
    private CancellationTokenSource? _waiting;

    [Inject] private HostMode HostMode { get; set; } = default!;
    [Inject] private IHostSessionBridge HostSessionBridge { get; set; } = default!;
    [Inject] private AppSessionState Session { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;

    [Parameter] public string ReturnPath { get; set; } = "/login";
    [Parameter] public string? Invite { get; set; }
    [Parameter] public bool ShowDivider { get; set; }
    [SupplyParameterFromQuery(Name = "googleError")] public string? GoogleError { get; set; }

    /// <summary>
    /// Null unless the invite maps to a destination; both the web return URL and the hybrid
    /// navigation branch on this value rather than on Invite itself.
    /// </summary>
    private string? InviteDestination => ClinicOnboardingNavigation.InvitationDestination(Invite);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The alert renders before the availability check, so an error from a failed redirect
        // still shows even when the button is hidden.
        if (!string.IsNullOrEmpty(_errorMessage))
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Error);
            builder.AddComponentParameter(2, "Dense", true);
            builder.AddComponentParameter(3, "ShowCloseIcon", false);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(alert => alert.AddContent(5, _errorMessage)));
            builder.CloseComponent();
        }

        if (!_available) return;

        if (ShowDivider)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "auth-form-card__divider");
            builder.OpenElement(8, "span");
            builder.AddContent(9, L["Or"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Binding Disabled to _isWaiting blocks a second click while a hybrid login is pending.
        builder.OpenComponent<MudButton>(10);
        builder.AddComponentParameter(11, "Variant", Variant.Outlined);
        builder.AddComponentParameter(12, "FullWidth", true);
        builder.AddComponentParameter(13, "Class", "auth-form-card__google");
        builder.AddComponentParameter(14, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, ContinueWithGoogle));
        builder.AddComponentParameter(15, "Disabled", _isWaiting);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
        {
            if (_isWaiting)
            {
                content.OpenComponent<MudProgressCircular>(17);
                content.AddComponentParameter(18, "Size", Size.Small);
                content.AddComponentParameter(19, "Indeterminate", true);
                content.AddComponentParameter(20, "Class", "me-2");
                content.CloseComponent();
                content.OpenElement(21, "span");
                content.AddContent(22, L["GoogleSignInWaiting"].Value);
                content.CloseElement();
                return;
            }

            content.AddMarkupContent(23, GoogleLogoMarkup);
            content.OpenElement(24, "span");
            content.AddContent(25, L["ContinueWithGoogle"].Value);
            content.CloseElement();
        }));
        builder.CloseComponent();

        // The Cancel link exists only during the hybrid wait, the only time there is a token
        // source to cancel.
        if (_isWaiting)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "auth-form-card__google-cancel");
            builder.OpenComponent<MudLink>(28);
            builder.AddComponentParameter(29, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CancelWaiting));
            builder.AddComponentParameter(30, "Underline", Underline.None);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(link => link.AddContent(32, L["Cancel"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Unknown error codes are never shown as received; they are replaced by a generic message
        // that is also passed through ServerMessage.
        if (!string.IsNullOrEmpty(GoogleError))
            _errorMessage = ExternalSignInMessages.IsKnown(GoogleError) ? L.ServerMessage(GoogleError) : L.ServerMessage("Google sign-in didn't finish. Try again");
        _available = await HostSessionBridge.IsGoogleSignInAvailableAsync();
    }

    private async Task ContinueWithGoogle()
    {
        // Clearing the old error first keeps a retry from showing a stale alert.
        _errorMessage = null;
        if (!HostMode.IsHybrid)
        {
            // Chooses & or ? by whether ReturnPath already has a query. For example, "/login" with
            // invite "a b" becomes "/login?invite=a%20b", and this whole target is escaped again
            // as the returnUrl value.
            var returnTarget = InviteDestination is null
                ? ReturnPath
                : ReturnPath + (ReturnPath.Contains('?') ? "&invite=" : "?invite=") + Uri.EscapeDataString(Invite!);
            // forceLoad leaves the Blazor app so the server endpoint handles the request.
            NavigationManager.NavigateTo("/auth/google?returnUrl=" + Uri.EscapeDataString(returnTarget),
                forceLoad: true);
            return;
        }

        // The component re-renders when the handler first yields, so the spinner and the Cancel
        // link appear during the await below.
        _isWaiting = true;
        _waiting = new CancellationTokenSource();
        try
        {
            var response = await HostSessionBridge.GoogleLoginAsync(_waiting.Token);
            if (response.Success && response.User is not null)
            {
                // The session is applied first because the fallback destination below is computed
                // from Session.SelectedTenant.
                Session.ApplyHostSession(response.User, response.Tenant, response.Token);
                Snackbar.Add(L["WelcomeBackUser", response.User.DisplayName], Severity.Success);
                // replace: true swaps out the current history entry instead of adding one.
                NavigationManager.NavigateTo(
                    InviteDestination ?? ClinicOnboardingNavigation.Destination(Session.SelectedTenant),
                    forceLoad: false,
                    replace: true);
            }
            else if (response.Message != "Google sign-in was cancelled")
            {
                // With no message, the generic LoginFailedMessage is used; otherwise the server
                // text goes through ServerMessage.
                _errorMessage = response.Message is null
                    ? L["LoginFailedMessage"]
                    : L.ServerMessage(response.Message);
            }
        }
        catch (OperationCanceledException) when (_waiting.IsCancellationRequested) { }
        catch (Exception ex) { _errorMessage = L["ErrorOccurred", ex.Message]; }
        finally
        {
            // Runs on every path, so the button re-enables and the token source is released even
            // after an exception.
            _isWaiting = false;
            _waiting?.Dispose();
            _waiting = null;
        }
    }

    private void CancelWaiting() => _waiting?.Cancel();

    /// <summary>
    /// Dispose only cancels; the token source itself is disposed by the finally block of the
    /// pending ContinueWithGoogle.
    /// </summary>
    public void Dispose() => _waiting?.Cancel();
}
