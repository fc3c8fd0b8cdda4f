/*
 * Shows a setup page to administrators whose selected tenant still needs setup, and sends everyone
 * else to the practice tab of clinic settings. OnInitializedAsync waits for the session, then sets
 * _isOnboarding. Until that flag is true, BuildRenderTree draws nothing, so the page stays blank
 * while the redirect happens. In onboarding it renders a header, an info alert with an optional
 * trial-end line and plan link, and the practice form. On save, FinishSetupAsync reselects the
 * tenant through the host bridge and leaves onboarding only if a fresh snapshot shows setup is
 * finished.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.ClinicAdmin;

namespace ValmeRex.Shared.UI.Pages
{
    /// <summary>
    /// Both attributes must be satisfied, so the page needs a signed-in user in the Administrator
    /// role.
    /// </summary>
    [Authorize]
    [Authorize(Roles = "Administrator")]
    [Route("/clinic-profile")]
    public class ClinicProfile : ComponentBase
    {
        [Inject] private AppSessionState Session { get; set; } = null!;

        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

        [Inject] private IHostSessionBridge HostSessionBridge { get; set; } = null!;

        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Stays false until OnInitializedAsync confirms that setup is required.
        /// </summary>
        private bool _isOnboarding;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_isOnboarding)
                return;

            // Sequence numbers are fixed literals tied to each source position, so Blazor's diff
            // can match frames across renders. The gaps between them do no harm.
            builder.OpenComponent<PageHeader>(0);
            builder.AddComponentParameter(1, "Title", (string)L["ClinicProfile"]);
            builder.CloseComponent();

            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Info);
            builder.AddComponentParameter(5, "Class", "mb-4");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert =>
            {
                alert.OpenComponent<MudText>(7);
                alert.AddAttribute(8, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(9, (string)L["FinishClinicSetup"])));
                alert.CloseComponent();

                // The trial line appears only when the tenant has an expiry. The date is shown in
                // local time using the culture's short date pattern.
                if (Session.SelectedTenant?.SubscriptionAccessExpiresAt is DateTime trialEnd)
                {
                    alert.OpenComponent<MudText>(10);
                    alert.AddComponentParameter(11, "Typo", Typo.button);
                    alert.AddComponentParameter(12, "Class", "mt-1");
                    alert.AddAttribute(13, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(14, (string)L["TrialEndsOn", trialEnd.ToLocalTime().ToString("d")]);
                        text.AddMarkupContent(15, " ");
                        text.OpenComponent<MudLink>(16);
                        text.AddComponentParameter(17, "Href", "/subscription");
                        text.AddComponentParameter(18, "Typo", Typo.button);
                        text.AddAttribute(19, "ChildContent", (RenderFragment)(link =>
                            link.AddContent(20, (string)L["ChooseAPlan"])));
                        text.CloseComponent();
                    }));
                    alert.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<ClinicPracticeForm>(22);
            builder.AddComponentParameter(23, "Onboarding", true);
            // Creating the callback with this as receiver makes the page re-render after
            // FinishSetupAsync completes.
            builder.AddComponentParameter(24, "Saved", EventCallback.Factory.Create<ClinicProfileDto>(this, FinishSetupAsync));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await Session.EnsureInitializedAsync();
            // A missing tenant counts as not onboarding and also redirects. replace: true keeps
            // this page out of the browser history.
            _isOnboarding = Session.SelectedTenant?.RequiresSetup == true;
            if (!_isOnboarding)
                Navigation.NavigateTo("clinic-settings?tab=practice", replace: true);
        }

        private async Task FinishSetupAsync(ClinicProfileDto profile)
        {
            // With no selected tenant the save is ignored and the form stays on screen.
            if (Session.SelectedTenant is not { } tenant)
                return;

            await HostSessionBridge.SetSelectedTenantAsync(tenant);
            var refreshed = await HostSessionBridge.GetSessionSnapshotAsync();
            // A null snapshot, or a tenant that still requires setup, leaves everything as it was,
            // so the user can save again.
            if (refreshed?.SelectedTenant is { RequiresSetup: false })
            {
                Session.ApplyHostSession(refreshed.User, refreshed.SelectedTenant, null);
                Session.SetClinicProfile(profile);
                _isOnboarding = false;
                var target = HostSessionBridge.GetPendingNavigationUrl("/");
                // The second argument is forceLoad. A pending URL is the server's sign-in endpoint,
                // which only a full page load reaches; the "/" fallback stays in the app.
                Navigation.NavigateTo(target ?? "/", target != null);
            }
        }
    }
}
