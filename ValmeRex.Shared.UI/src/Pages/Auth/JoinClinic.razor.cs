/*
 * Turns an invitation token from the route into one of three screens: a progress bar, an error
 * card, or an invitation card whose sign-in and register links carry the token. OnInitializedAsync
 * checks the token's shape, sends signed-in users straight to tenant selection, and otherwise,
 * outside hybrid mode, asks an optionally registered invitation service for a preview. It shares
 * its result with BuildRenderTree only through the _preview, _error and _isLoading fields, which
 * the render method reads to pick its branch.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Auth;

/// <summary>
/// Landing page for a practice staff/care-provider invitation link.
/// Signed-in users are sent on to tenant selection with the invite attached.
/// Standalone builds preview the invite and offer sign-in or registration,
/// both of which carry the invite token along.
/// </summary>
[Authorize]
[AllowAnonymous]
[Layout(typeof(ValmeRex.Shared.UI.Components.Layout.AuthLayout))]
[Route("/join/{Token}")]
public class JoinClinic : ComponentBase
{
    /// <summary>
    /// Stays null in hybrid mode, when no invitation service is registered, or when the preview
    /// fails; the card then shows the generic title and no details.
    /// </summary>
    private TenantInvitationPreviewDto? _preview;
    /// <summary>
    /// When this is not null, the render takes the error branch; it is set for a malformed token or
    /// a failed preview.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Starts true so that renders before initialization finishes show only the progress bar.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// Bound from the route segment; the empty default still goes through the IsWellFormed check.
    /// </summary>
    [Parameter] public string Token { get; set; } = string.Empty;

    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Resolving the invitation service at run time lets the page work when that service is not
    /// registered, because GetService returns null instead of throwing.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Must finish before IsAuthenticated is read below.
        await Session.EnsureInitializedAsync();

        // The shape check runs before the sign-in check, so a signed-in user with a malformed link
        // sees the error rather than being redirected.
        if (!TenantInvitationLinks.IsWellFormed(Token))
        {
            _error = L["InvitationLinkInvalid"];
            _isLoading = false;
            return;
        }

        if (Session.IsAuthenticated)
        {
            // replace: true overwrites this history entry, so Back does not return to the join
            // page; _isLoading is left unchanged because the page is being left.
            NavigationManager.NavigateTo(WithInvite("/tenant-selection"), forceLoad: false, replace: true);
            return;
        }

        // Only standalone builds preview the invitation before sign-in.
        if (!HostMode.IsHybrid)
        {
            // If the service is null, no preview and no error are set, and the generic invitation
            // card is shown.
            var invitations = Services.GetService<ITenantInvitationService>();
            if (invitations is not null)
            {
                var result = await invitations.PreviewAsync(Token);
                if (result.Valid)
                {
                    _preview = result.Response;
                }
                else
                {
                    // The server's error text goes through the localizer's ServerMessage helper
                    // before it is shown.
                    _error = L.ServerMessage(result.GetErrorMessage());
                }
            }
        }

        // Reached in hybrid mode and in standalone mode, whether or not a preview was loaded.
        _isLoading = false;
    }

    /// <summary>
    /// EscapeDataString percent-encodes the token so characters such as &amp; or = cannot break the
    /// query; for example, "a b" gives "/login?invite=a%20b".
    /// </summary>
    private string WithInvite(string path) => path + "?invite=" + Uri.EscapeDataString(Token);

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position so the diff can match frames
    /// between renders; each branch below uses its own range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["ClinicInvitation"].Value)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "join-page");
        builder.OpenElement(5, "main");
        builder.AddAttribute(6, "class", "auth-form-panel");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "auth-form-card");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "join-page__brand");
        builder.OpenComponent<BrandMark>(11);
        builder.AddComponentParameter(12, "Class", "auth-brand-mark");
        builder.CloseComponent();
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "join-page__brand-name");
        builder.AddContent(15, L["AppTitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes priority over an error, and an error takes priority over the invitation
        // card.
        if (_isLoading)
        {
            builder.OpenComponent<MudProgressLinear>(16);
            builder.AddComponentParameter(17, "Indeterminate", true);
            builder.AddComponentParameter(18, "Color", Color.Primary);
            builder.CloseComponent();
        }
        else if (_error != null)
        {
            builder.OpenElement(19, "header");
            builder.AddAttribute(20, "class", "auth-form-card__heading");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "auth-form-card__eyebrow");
            builder.AddContent(23, L["ClinicInvitation"].Value);
            builder.CloseElement();
            builder.OpenElement(24, "h2");
            builder.AddAttribute(25, "class", "auth-form-card__title");
            builder.AddContent(26, L["InvitationCannotBeUsed"].Value);
            builder.CloseElement();
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "auth-form-card__subtitle");
            builder.AddContent(29, _error);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<MudButton>(30);
            builder.AddComponentParameter(31, "Variant", Variant.Outlined);
            builder.AddComponentParameter(32, "Color", Color.Primary);
            builder.AddComponentParameter(33, "FullWidth", true);
            builder.AddComponentParameter(34, "Class", "auth-form-card__submit");
            // This link has no invite query because the token cannot be used.
            builder.AddComponentParameter(35, "Href", "/login");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, L["SignIn"].Value)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(38, "header");
            builder.AddAttribute(39, "class", "auth-form-card__heading");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "auth-form-card__eyebrow");
            builder.AddContent(42, L["ClinicInvitation"].Value);
            builder.CloseElement();
            builder.OpenElement(43, "h2");
            builder.AddAttribute(44, "class", "auth-form-card__title");
            // With a preview, the tenant name is passed as a format argument to the
            // YouAreInvitedTo string.
            builder.AddContent(45, _preview == null
                ? L["JoinClinicGenericTitle"].Value
                : L["YouAreInvitedTo", _preview.TenantName].Value);
            builder.CloseElement();

            if (_preview != null)
            {
                builder.OpenElement(46, "p");
                builder.AddAttribute(47, "class", "join-page__meta");
                builder.OpenElement(48, "span");
                builder.AddContent(49, L["InvitedBy"].Value);
                builder.AddContent(50, " ");
                builder.OpenElement(51, "strong");
                builder.AddContent(52, _preview.InvitedByDisplayName);
                builder.CloseElement();
                builder.CloseElement();
                // The role line is left out when RoleName is null or empty.
                if (!string.IsNullOrEmpty(_preview.RoleName))
                {
                    builder.OpenElement(53, "span");
                    builder.AddContent(54, _preview.RoleName);
                    builder.CloseElement();
                }
                builder.OpenElement(55, "span");
                builder.AddContent(56, L["Expires"].Value);
                builder.AddContent(57, " ");
                // The format gives the day without a leading zero, the abbreviated month name and
                // a four-digit year, using the current culture.
                builder.AddContent(58, _preview.ExpiresAt.ToString("d MMM yyyy"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(59, "p");
            builder.AddAttribute(60, "class", "auth-form-card__subtitle");
            builder.AddContent(61, L["JoinClinicSubtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<MudButton>(62);
            builder.AddComponentParameter(63, "Variant", Variant.Filled);
            builder.AddComponentParameter(64, "Color", Color.Primary);
            builder.AddComponentParameter(65, "FullWidth", true);
            builder.AddComponentParameter(66, "Class", "auth-form-card__submit");
            // The token rides along so sign-in can continue with the invitation.
            builder.AddComponentParameter(67, "Href", WithInvite("/login"));
            builder.AddAttribute(68, "ChildContent", (RenderFragment)(content => content.AddContent(69, L["SignInToAccept"].Value)));
            builder.CloseComponent();

            builder.OpenElement(70, "p");
            builder.AddAttribute(71, "class", "auth-form-card__footer");
            builder.AddContent(72, L["DontHaveAccount"].Value);
            builder.AddContent(73, " ");
            builder.OpenComponent<MudLink>(74);
            // Registration gets the same invite query as sign-in.
            builder.AddComponentParameter(75, "Href", WithInvite("/register"));
            builder.AddComponentParameter(76, "Class", "auth-form-card__footer-link");
            builder.AddComponentParameter(77, "Underline", Underline.None);
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(content => content.AddContent(79, L["CreateAccount"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // These close the card, the main panel and the outer join-page div, in the reverse of the
        // order they were opened.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
