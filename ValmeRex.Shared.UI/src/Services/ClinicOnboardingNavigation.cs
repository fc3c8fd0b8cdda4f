/*
 * Maps a user's clinic state to the route they should land on: tenant selection when no clinic is
 * chosen, the setup page while setup is required, otherwise home. RequiredRedirect applies the
 * same rules as a per-page guard and also sends expired subscriptions back to tenant selection.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Services;

public static class ClinicOnboardingNavigation
{
    public static string Destination(TenantDto? tenant) => tenant switch
    {
        null => "/tenant-selection",
        { RequiresSetup: false } => "/",
        _ => SetupPath,
    };

    public static string? InvitationDestination(string? inviteToken) =>
        TenantInvitationLinks.IsWellFormed(inviteToken)
            ? "/tenant-selection?invite=" + Uri.EscapeDataString(inviteToken!)
            : null;

    public static string? RequiredRedirect(string? pageName, bool isAuthenticated, TenantDto? tenant, DateTime utcNow)
    {
        const string subscriptionPage = "ValmeRex.Shared.UI.Pages.Administration.ClinicSubscription";
        // Nothing redirects for signed-out users, null names, pages outside the UI Pages
        // namespace, Auth pages, or the subscription page, which keeps an expired clinic able to
        // reach it.
        if (!isAuthenticated
            || pageName is null
            || !pageName.StartsWith("ValmeRex.Shared.UI.Pages.", StringComparison.Ordinal)
            || pageName.StartsWith("ValmeRex.Shared.UI.Pages.Auth.", StringComparison.Ordinal)
            || pageName == subscriptionPage)
        {
            return null;
        }
        // && binds tighter than ||, so this fires when there is no tenant or when the expiry is at
        // or before utcNow; a null expiry counts as current, and an expiry of 10:00 with now at
        // 10:00 redirects.
        if (tenant is null || tenant.SubscriptionAccessExpiresAt is { } expiresAt && expiresAt <= utcNow)
        {
            // An authenticated page needs a selected clinic whose subscription access is still current.
            return "/tenant-selection";
        }
        // The clinic profile page is exempt so that setup itself can load without redirecting to
        // itself.
        return tenant is { RequiresSetup: true } && pageName != "ValmeRex.Shared.UI.Pages.ClinicProfile"
            ? SetupPath
            : null;
    }

    public const string SetupPath = "/clinic-profile?onboarding=true";
}
