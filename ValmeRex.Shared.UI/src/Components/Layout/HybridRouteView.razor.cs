/*
 * Gates every routed page. OnParametersSetAsync prepares the session, and the branch list when a
 * tenant is selected on a protected route. It then either redirects for onboarding or marks the
 * view ready; until then only a loading bar renders. Anonymous routes render directly through
 * RouteView. Other routes go through AuthorizeView: signed-out users are sent to RedirectToLogin,
 * and signed-in users are routed by HybridRoutePolicy, host mode and connectivity to the page, a
 * connection-required notice, a permission error or an online-module notice. A connectivity
 * subscription, added on init and removed on dispose, re-renders the view so that choice follows
 * network changes.
 */
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout
{
    public class HybridRouteView : ComponentBase, IDisposable
    {
        /// <summary>
        /// Reset at the start of each parameter set, so a new route never renders with the previous
        /// route's readiness; it stays false when an onboarding redirect is issued.
        /// </summary>
        private bool _ready;

        [Parameter, EditorRequired]
        public RouteData RouteData { get; set; } = default!;

        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] private IClientConnectivity Connectivity { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private AppSessionState Session { get; set; } = default!;
        [Inject] private HybridRoutePolicy RoutePolicy { get; set; } = default!;
        [Inject] private HostMode Host { get; set; } = default!;
        /// <summary>
        /// Used to fetch BranchSelection with GetService, which returns null when it is not
        /// registered; the pattern match then skips the branch load.
        /// </summary>
        [Inject] private IServiceProvider Services { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_ready)
            {
                builder.OpenComponent<AppLoadingBar>(0);
                builder.CloseComponent();
                return;
            }

            // This check comes before AuthorizeView, so public pages render without any
            // authentication state or policy authorization.
            if (RoutePolicy.IsAnonymous(RouteData))
            {
                builder.OpenComponent<RouteView>(1);
                builder.AddComponentParameter(2, "RouteData", RouteData);
                builder.AddComponentParameter(3, "DefaultLayout", typeof(MainLayout));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<AuthorizeView>(4);
            // The fragment runs RenderAuthorized on its own builder, whose sequence numbers 6 to
            // 27 fall between this attribute's 5 and NotAuthorized's 28.
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(authenticatedUser => content =>
                RenderAuthorized(content, authenticatedUser)));
            builder.AddAttribute(28, "NotAuthorized", (RenderFragment<AuthenticationState>)(anonymousUser => content =>
            {
                content.OpenComponent<RedirectToLogin>(29);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderAuthorized(RenderTreeBuilder builder, AuthenticationState authenticatedUser)
        {
            // The website serves the pages that the policy counts neither local nor remote; their
            // own authorization rules still apply through AuthorizeRouteView.
            var websitePage = !Host.IsHybrid && !RoutePolicy.IsLocal(RouteData) && !RoutePolicy.IsRemote(RouteData);
            // On the website host, a route that is neither local nor remote passes this gate even
            // when IsAuthorized is false; the page's own rules are then left to
            // AuthorizeRouteView. In the hybrid app websitePage is always false, so IsAuthorized
            // alone decides.
            if (websitePage || RoutePolicy.IsAuthorized(RouteData, authenticatedUser.User))
            {
                // Local routes render even offline, while the rest need Connectivity.HasNetwork;
                // for example, an authorized remote route with no network shows ConnectionRequired
                // instead.
                if (RoutePolicy.IsLocal(RouteData) || Connectivity.HasNetwork)
                {
                    builder.OpenComponent<AuthorizeRouteView>(6);
                    builder.AddComponentParameter(7, "RouteData", RouteData);
                    builder.AddComponentParameter(8, "DefaultLayout", typeof(MainLayout));
                    // A failure of the page's own authorization rules also ends at the login
                    // redirect rather than at an inline message.
                    builder.AddAttribute(9, "NotAuthorized", (RenderFragment<AuthenticationState>)(routeAuthorization => redirect =>
                    {
                        redirect.OpenComponent<RedirectToLogin>(10);
                        redirect.CloseComponent();
                    }));
                    builder.CloseComponent();
                    return;
                }

                // LayoutView keeps MainLayout around the notice, so the shell stays usable while
                // the page itself is withheld.
                builder.OpenComponent<LayoutView>(11);
                builder.AddComponentParameter(12, "Layout", typeof(MainLayout));
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(layout =>
                {
                    layout.OpenComponent<ConnectionRequired>(14);
                    layout.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            // This point is reached only when the policy denied the user; routes the policy
            // classifies as local or remote then get a localized permission error inside the main
            // layout.
            if (RoutePolicy.IsLocal(RouteData) || RoutePolicy.IsRemote(RouteData))
            {
                builder.OpenComponent<LayoutView>(15);
                builder.AddComponentParameter(16, "Layout", typeof(MainLayout));
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(layout =>
                {
                    layout.OpenComponent<MudAlert>(18);
                    layout.AddComponentParameter(19, "Severity", Severity.Error);
                    layout.AddComponentParameter(20, "Variant", Variant.Outlined);
                    layout.AddComponentParameter(21, "Class", "ma-4");
                    layout.AddAttribute(22, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.AddContent(23, L["NoPermissionForModule"].Value);
                    }));
                    layout.CloseComponent();
                }));
                builder.CloseComponent();
                return;
            }

            // The route is neither local nor remote by policy, in the desktop app.
            builder.OpenComponent<LayoutView>(24);
            builder.AddComponentParameter(25, "Layout", typeof(MainLayout));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<OnlineModuleRequired>(27);
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // The handler is removed in Dispose; without that, the connectivity service would keep
            // this component alive and keep re-rendering it after it leaves the page.
            Connectivity.ConnectivityChanged += HandleConnectivityChanged;
        }

        protected override async Task OnParametersSetAsync()
        {
            _ready = false;
            // The session has to be initialized before SelectedTenant and IsAuthenticated are read
            // below.
            await Session.EnsureInitializedAsync();
            // The shell's branch picker loads with the session, before the page, so its load never
            // meets the page's first load on the circuit's one DbContext.
            if (Session.SelectedTenant is not null && !RoutePolicy.IsAnonymous(RouteData)
                && Services.GetService(typeof(BranchSelection)) is BranchSelection branches)
                await branches.EnsureLoadedAsync();
            // The onboarding check receives the page's full type name, the sign-in state, the
            // tenant and the current UTC time. A non-null result navigates with replace, so Back
            // does not return to the gated page, and _ready stays false, so the loading bar
            // remains during the navigation.
            var redirect = ClinicOnboardingNavigation.RequiredRedirect(
                RouteData.PageType.FullName,
                Session.IsAuthenticated,
                Session.SelectedTenant,
                DateTime.UtcNow);
            if (redirect is not null)
                Navigation.NavigateTo(redirect, replace: true);
            else
                _ready = true;
        }

        /// <summary>
        /// InvokeAsync moves StateHasChanged onto the renderer's context, since the event can come
        /// from elsewhere; the re-render re-reads HasNetwork, so a remote page switches between its
        /// content and ConnectionRequired.
        /// </summary>
        private void HandleConnectivityChanged(object? sender, bool isOnline) =>
            _ = InvokeAsync(StateHasChanged);

        /// <summary>
        /// Unsubscribes the same handler added in OnInitialized.
        /// </summary>
        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= HandleConnectivityChanged;
        }
    }
}
