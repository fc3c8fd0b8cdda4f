/*
 * Runs the page where a signed-in user picks, creates or joins a clinic (tenant) before entering
 * the app. On init it waits for the session, sends anonymous users to login, and holds users with
 * an unverified email on a verification step. Otherwise it loads pending invitations, previews any
 * invite token from the query string, then fetches the accessible tenants, and may enter a lone
 * clinic automatically. Most actions branch on HostMode.IsHybrid: hybrid mode uses the online
 * onboarding client, other modes use services resolved from the container, which may be absent.
 * Entering a clinic always goes through SelectTenantAsync, which confirms the choice with a
 * session snapshot before navigating.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Auth;

[Authorize]
[Layout(typeof(Components.Layout.EmptyLayout))]
[Route("/tenant-selection")]
public partial class TenantSelection : ComponentBase
{
    private const string JoinWithInvitationIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>";

    private const string EmptyTenantsIcon =
        "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><path d=\"M12,7V3H2v18h20V7H12z M6,19H4v-2h2V19z M6,15H4v-2h2V15z M6,11H4V9h2V11z M6,7H4V5h2V7z M10,19H8v-2h2V19z M10,15H8v-2h2 V15z M10,11H8V9h2V11z M10,7H8V5h2V7z M20,19h-8v-2h2v-2h-2v-2h2v-2h-2V9h8V19z M18,11h-2v2h2V11z M18,15h-2v2h2V15z\"/></g>";

    /// <summary>
    /// Bound from the "invite" query parameter; when non-empty it is previewed during workspace
    /// loading, and DismissLinkInvitation strips it from the URL.
    /// </summary>
    [SupplyParameterFromQuery(Name = "invite")]
    public string? Invite { get; set; }

    [Inject] private CultureState CultureState { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private IHostSessionBridge HostSessionBridge { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Used to resolve optional services at call time; GetService returns null when nothing is
    /// registered, and each caller treats that as "unavailable" rather than failing.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    private List<TenantDto> _tenants = new();
    private List<TenantInvitationDto> _pendingInvitations = new();
    private ElementReference _createFormElement;
    private bool _showCreateForm;
    private bool _showJoinForm;
    private bool _isBusy;
    private bool _isJoining;
    private bool _isAdmin;
    /// <summary>
    /// Token and preview of the invitation link currently shown; the token is kept only alongside a
    /// successful preview, and accepting requires both.
    /// </summary>
    private string? _linkToken;
    private TenantInvitationPreviewDto? _linkInvitation;
    private string? _linkError;
    private string _searchTerm = string.Empty;
    private string _inviteInput = string.Empty;
    /// <summary>
    /// Set when the email is unverified; workspace loading stops until CheckVerifiedAsync confirms
    /// verification.
    /// </summary>
    private bool _needsVerification;
    private bool _isVerifying;
    private string? _verificationNotice;
    private Severity _verificationNoticeSeverity = Severity.Info;

    /// <summary>
    /// Administrators may always create; anyone else only while they have no tenants. Example: a
    /// non-admin with one tenant gets false, so ToggleCreateForm and CreateTenantAsync both refuse.
    /// </summary>
    private bool _canCreateTenants => _isAdmin || !_tenants.Any();

    /// <summary>
    /// Each access constructs a new instance from the current services, host mode and session.
    /// </summary>
    private ValmeRex.Shared.UI.Services.AccountEmailActions AccountEmail =>
        new(Services, HostMode, Session);

    /// <summary>
    /// Resolved on every access with GetRequiredService, which throws if unregistered; every use in
    /// this class sits inside a hybrid-mode branch.
    /// </summary>
    private ValmeRex.Sync.Client.Session.IClientOnboarding OnlineOnboarding =>
        Services.GetRequiredService<ValmeRex.Sync.Client.Session.IClientOnboarding>();

    /// <summary>
    /// Read from the current culture on each access, so a culture change shows on the next render.
    /// </summary>
    private bool _isRtl => CultureState.GetCurrentCulture().TextInfo.IsRightToLeft;

    private IEnumerable<TenantDto> FilteredTenants
    {
        get
        {
            // A blank or whitespace-only search shows the full list unfiltered.
            if (string.IsNullOrWhiteSpace(_searchTerm))
                return _tenants;

            // Case-insensitive substring match on name, key or description, with a blank
            // description skipped; e.g. "nor" matches a tenant named "North Clinic".
            return _tenants.Where(tenant =>
                tenant.Name.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ||
                tenant.Key.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase) ||
                (!string.IsNullOrWhiteSpace(tenant.Description) &&
                 tenant.Description.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase)));
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The session must be initialized before IsAuthenticated and CurrentUser are read.
        await Session.EnsureInitializedAsync();

        if (!Session.IsAuthenticated)
        {
            // replace: true keeps this page out of history, so Back does not return here.
            NavigationManager.NavigateTo("/login", forceLoad: false, replace: true);
            return;
        }

        // The cached flag is checked first and the server asked only when it is false; returning
        // here leaves tenants unloaded until CheckVerifiedAsync succeeds.
        if (!Session.CurrentUser!.EmailVerified && !await IsEmailVerifiedAsync())
        {
            _needsVerification = true;
            return;
        }

        await LoadWorkspaceAsync();
    }

    private async Task LoadWorkspaceAsync()
    {
        _isAdmin = Session.CurrentUser!.Roles.Contains("Administrator");
        // Invitations and the link preview are loaded before tenants because LoadTenantsAsync and
        // the auto-select check below both read _pendingInvitations and _linkInvitation.
        await LoadPendingInvitationsAsync();

        if (!string.IsNullOrEmpty(Invite))
            await PreviewLinkAsync(Invite);

        await LoadTenantsAsync();

        // No clinic selected yet, a single clinic and nothing else waiting for an
        // answer (a pending invitation, a link in this query string) — there's no
        // real choice to make, so enter that clinic directly. A clinic whose own
        // access isn't in good standing is left for the user to pick instead,
        // since entering it would only land them on the page asking for payment.
        if (Session.SelectedTenant is null
            && _tenants is { Count: 1 } && _tenants[0] is { IsSubscriptionEligible: true } only
            && !_pendingInvitations.Any() && _linkInvitation is null && string.IsNullOrEmpty(_linkError))
        {
            // Example: one eligible tenant, zero pending invitations and no invite parameter, so
            // the user is taken straight into that clinic.
            await SelectTenantAsync(only);
        }
    }

    /// <summary>
    /// Any failure counts as unverified, and its message is shown as an error notice on the
    /// verification step.
    /// </summary>
    private async Task<bool> IsEmailVerifiedAsync()
    {
        try
        {
            return await AccountEmail.IsEmailVerifiedAsync();
        }
        catch (Exception exception)
        {
            _verificationNoticeSeverity = Severity.Error;
            _verificationNotice = exception.Message;
            return false;
        }
    }

    /// <summary>
    /// Re-asks the server; on success clears the notice and runs the full workspace load that
    /// OnInitializedAsync skipped.
    /// </summary>
    private async Task CheckVerifiedAsync()
    {
        _isVerifying = true;
        try
        {
            if (await AccountEmail.IsEmailVerifiedAsync())
            {
                _needsVerification = false;
                _verificationNotice = null;
                await LoadWorkspaceAsync();
            }
            else
            {
                _verificationNoticeSeverity = Severity.Warning;
                _verificationNotice = L["EmailStillNotVerified"];
            }
        }
        catch (Exception exception)
        {
            _verificationNoticeSeverity = Severity.Error;
            _verificationNotice = exception.Message;
        }
        finally
        {
            _isVerifying = false;
        }
    }

    private async Task ResendVerificationAsync()
    {
        _isVerifying = true;
        try
        {
            // Sent in the user's current culture; success names the user's email, failure shows
            // the server message through L.ServerMessage.
            var result = await AccountEmail.SendVerificationAsync(CultureState.CurrentCultureName);
            _verificationNoticeSeverity = result.Success ? Severity.Success : Severity.Warning;
            _verificationNotice = result.Success
                ? L["VerificationEmailSent", Session.CurrentUser?.Email ?? string.Empty]
                : L.ServerMessage(result.Message);
        }
        catch (Exception exception)
        {
            _verificationNoticeSeverity = Severity.Error;
            _verificationNotice = exception.Message;
        }
        finally
        {
            _isVerifying = false;
        }
    }

    private async Task LoadTenantsAsync()
    {
        // On failure the previous tenant list is kept and the error goes to a snackbar.
        _isBusy = true;
        try
        {
            var tenants = await HostSessionBridge.GetAccessibleTenantsAsync();
            _tenants = tenants.ToList();

            // The create form opens by itself only when there is nothing else to act on: no
            // tenants, no pending invitations and no previewed link.
            _showCreateForm = _tenants.Count == 0 && _pendingInvitations.Count == 0 && _linkInvitation is null;
        }
        catch (Exception exception)
        {
            Snackbar.Add(exception.Message, Severity.Error);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async Task LoadPendingInvitationsAsync()
    {
        try
        {
            // Hybrid asks the online client; otherwise the local invitation service is used if
            // registered, with a null response or no service giving an empty list.
            _pendingInvitations = HostMode.IsHybrid
                ? await OnlineOnboarding.GetInvitationsAsync()
                : Services.GetService<ITenantInvitationService>() is { } locator
                    ? (await locator.GetPendingForUserAsync(Session.CurrentUser!.Id)).Response
                      ?? new List<TenantInvitationDto>()
                    : new List<TenantInvitationDto>();
        }
        catch (Exception exception)
        {
            // Errors empty the list so stale invitations are not offered.
            _pendingInvitations = new List<TenantInvitationDto>();
            Snackbar.Add(exception.Message, Severity.Error);
        }
    }

    private void ToggleCreateForm()
    {
        // Repeats the permission rule so the form cannot be opened by a direct call.
        if (!_canCreateTenants)
            return;

        _showCreateForm = !_showCreateForm;
    }

    private void ToggleJoinForm()
    {
        _showJoinForm = !_showJoinForm;
        // Cleared on both open and close so reopening starts empty.
        _inviteInput = string.Empty;
    }

    private async Task HandleInviteKeyDown(KeyboardEventArgs e)
    {
        if (e.Key != "Enter")
            return;
        await PreviewTypedInvitationAsync();
    }

    private async Task PreviewTypedInvitationAsync()
    {
        // Ignores blank input and requests made while another preview or acceptance is running.
        if (string.IsNullOrWhiteSpace(_inviteInput) || _isJoining)
            return;
        await PreviewLinkAsync(_inviteInput);
        // The form closes only when a preview came back, so on error the typed text stays for
        // correction.
        if (_linkInvitation is not null)
        {
            _showJoinForm = false;
            _inviteInput = string.Empty;
        }
    }

    private async Task PreviewLinkAsync(string input)
    {
        // Clears all link state first so a stale preview never shows beside a new error.
        _linkToken = null;
        _linkInvitation = null;
        _linkError = null;
        string token;
        // Input that fails to parse sets an error without contacting any service.
        if (!ValmeRex.Services.TenantInvitationLinks.TryParseToken(input, out token))
        {
            _linkError = L["InvitationLinkInvalid"];
            return;
        }

        _isJoining = true;
        try
        {
            var (preview, error) = await SendLinkAsync(token, accept: false);
            _linkToken = preview is null ? null : token;
            _linkInvitation = preview;
            _linkError = error;
        }
        catch (Exception exception)
        {
            // Unexpected failures become the link error text, prefixed with the localized "Error".
            _linkError = $"{L["Error"]}: {exception.Message}";
        }
        finally
        {
            _isJoining = false;
        }
    }

    private async Task AcceptLinkInvitationAsync()
    {
        // Needs a previewed token and blocks a second acceptance while one is running.
        if (_linkToken is null || _linkInvitation is null || _isJoining)
            return;

        _isJoining = true;
        try
        {
            // Membership is checked before accepting because the reload below would include the
            // tenant; it only suppresses the "accepted" message for existing members.
            var wasMember = _tenants.Any(t => t.Id == _linkInvitation.InvitedTenantId);
            var (accepted, error) = await SendLinkAsync(_linkToken, accept: true);

            if (accepted is null)
            {
                // The link could no longer be used.
                _linkInvitation = null;
                _linkToken = null;
                _linkError = error ?? L["InvitationUnavailable"];
                return;
            }

            if (!wasMember)
                Snackbar.Add(L["InvitationAccepted"], Severity.Success);

            _linkInvitation = null;
            _linkToken = null;
            // Reloads so the joined tenant appears in _tenants for the lookup by InvitedTenantId.
            await LoadTenantsAsync();

            // Land the user straight inside the clinic the link takes them to,
            // but only while that clinic's own access is in good standing (see
            // LoadWorkspaceAsync); otherwise show why it can't be entered.
            var joined = _tenants.FirstOrDefault(t => t.Id == accepted.InvitedTenantId);
            // If the tenant is missing and carries no access message, nothing further happens.
            if (joined is { IsSubscriptionEligible: true })
                await SelectTenantAsync(joined);
            else if (!string.IsNullOrWhiteSpace(joined?.AccessMessage))
                Snackbar.Add(joined.AccessMessage!, Severity.Warning);
        }
        catch (Exception exception)
        {
            Snackbar.Add($"{L["Error"]}: {exception.Message}", Severity.Error);
        }
        finally
        {
            _isJoining = false;
        }
    }

    private void DismissLinkInvitation()
    {
        _linkToken = null;
        _linkInvitation = null;
        _linkError = null;

        // When the link came from the query string, the URL is replaced without it so a reload
        // does not preview it again.
        if (!string.IsNullOrEmpty(Invite))
            NavigationManager.NavigateTo("/tenant-selection", forceLoad: false, replace: true);
    }

    /// <summary>Previews or accepts an invitation link: in hybrid mode through the online onboarding
    /// client, otherwise through the locally registered invitation service.</summary>
    private async Task<(TenantInvitationPreviewDto? Preview, string? Error)> SendLinkAsync(string token, bool accept)
    {
        // In hybrid mode a failed outcome yields its message, or the generic "unavailable" text
        // when it has none.
        if (HostMode.IsHybrid)
        {
            var outcome = accept
                ? await OnlineOnboarding.AcceptInvitationLinkAsync(token)
                : await OnlineOnboarding.PreviewInvitationLinkAsync(token);

            return outcome.Success
                ? (outcome.Invitation, null)
                : (null, outcome.Message ?? L["InvitationUnavailable"]);
        }

        // With no local invitation service registered the link is treated as unavailable.
        if (Services.GetService<ITenantInvitationService>() is not { } service)
            return (null, L["InvitationUnavailable"]);

        var result = accept
            ? await service.AcceptLinkAsync(token, Session.CurrentUser!.Id)
            : await service.PreviewAsync(token);

        // Valid results give the invitation; otherwise the result's own error message.
        return result.Valid
            ? (result.Response, null)
            : (null, result.GetErrorMessage());
    }

    private async Task CreateTenantAsync()
    {
        // A missing local tenant service only blocks creation outside hybrid mode, where creation
        // goes through the online client instead.
        var tenantService = Services.GetService<ITenantService>();
        if (!HostMode.IsHybrid && tenantService is null)
            return;

        if (!_canCreateTenants || _isBusy)
            return;

        _isBusy = true;
        try
        {
            // Form values are read from the DOM through a JS module, which await using disposes
            // right after the read.
            var formModule = await JS.InvokeAsync<IJSObjectReference>("import",
                "./_content/ValmeRex.Shared.UI/js/clinicCreateForm.js");

            TenantCreateDto createModel;
            await using (formModule)
            {
                createModel = await formModule.InvokeAsync<TenantCreateDto>("read", _createFormElement);
            }

            // Name and key are required; other fields are passed on as read.
            if (string.IsNullOrWhiteSpace(createModel.Name) || string.IsNullOrWhiteSpace(createModel.Key))
            {
                Snackbar.Add(L["TenantNameAndKeyRequired"], Severity.Warning);
                return;
            }

            var created = HostMode.IsHybrid
                ? await OnlineOnboarding.CreateClinicAsync(createModel)
                : await tenantService!.CreateTenantAsync(createModel, Session.CurrentUser!.Id);

            // A null result means creation failed without throwing.
            if (created is null)
            {
                Snackbar.Add(L["UnableToCreateTenant"], Severity.Error);
                return;
            }

            Snackbar.Add(L["TenantCreated", created.Name], Severity.Success);
            await LoadTenantsAsync();
            // Hidden after the reload so the form is closed whatever LoadTenantsAsync decided.
            _showCreateForm = false;
            await SelectTenantAsync(created);
        }
        catch (Exception exception)
        {
            Snackbar.Add(exception.Message, Severity.Error);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async Task SelectTenantAsync(TenantDto tenant)
    {
        _isBusy = true;
        try
        {
            // After selecting, the snapshot is read back to confirm the server now holds this
            // tenant; a null or mismatched snapshot throws, is shown as a snackbar, and nothing
            // navigates.
            await HostSessionBridge.SetSelectedTenantAsync(tenant);

            var snapshot = await HostSessionBridge.GetSessionSnapshotAsync();
            if (snapshot?.SelectedTenant?.Id != tenant.Id)
            {
                throw new InvalidOperationException(
                    "The server did not return the selected clinic session.");
            }
            // Local session state is updated before navigating so the destination page sees the
            // user and tenant.
            Session.ApplyHostSession(snapshot.User, snapshot.SelectedTenant!);
            var destination = ClinicOnboardingNavigation.Destination(snapshot.SelectedTenant!);
            // A pending URL from the bridge takes precedence over the onboarding destination and
            // forces a full page load; otherwise navigation stays in-app.
            var pendingUrl = HostSessionBridge.GetPendingNavigationUrl(destination);
            NavigationManager.NavigateTo(pendingUrl ?? destination, forceLoad: pendingUrl is not null, replace: true);
        }
        catch (Exception exception)
        {
            Snackbar.Add(exception.Message, Severity.Error);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async Task RenewAsync(TenantDto tenant)
    {
        // Outside hybrid mode the subscription page opens in-app; in hybrid mode it is handed to
        // the online module launcher and the user is told it opened in the browser.
        var path = Administration.ClinicSubscription.PagePath(tenant.Id);
        if (!HostMode.IsHybrid)
        {
            NavigationManager.NavigateTo(path);
            return;
        }

        _isBusy = true;
        try
        {
            await Services.GetRequiredService<ValmeRex.Sync.Client.Abstractions.IOnlineModuleLauncher>()
                .LaunchWebPageAsync(path);
            Snackbar.Add(L["RenewOpenedInBrowser"], Severity.Info);
        }
        catch (Exception exception)
        {
            Snackbar.Add(exception.Message, Severity.Error);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async Task AcceptInvitation(TenantInvitationDto invitation)
    {
        try
        {
            var service = Services.GetService<ITenantInvitationService>();
            // Outside hybrid mode the result is false when no service is registered or the
            // response is not Valid.
            var accepted = HostMode.IsHybrid
                ? await OnlineOnboarding.RespondToInvitationAsync(invitation.Id, true)
                : service is not null
                  && (await service.AcceptAsync(invitation.Id, Session.CurrentUser!.Id)).Valid;
            // Refreshes invitations so one that can no longer be answered disappears.
            if (!accepted)
            {
                Snackbar.Add(L["InvitationUnavailable"], Severity.Warning);
                await LoadPendingInvitationsAsync();
                return;
            }

            Snackbar.Add(L["InvitationAccepted"], Severity.Success);
            // Tenants reload before invitations; unlike the link flow, an ineligible clinic is
            // simply left in the list without a message.
            await LoadTenantsAsync();
            await LoadPendingInvitationsAsync();

            // Enter the clinic just joined right away, but only when its own
            // access is in good standing (see LoadWorkspaceAsync).
            var joined = _tenants.FirstOrDefault(t => t.Id == invitation.InvitedTenantId);
            if (joined is { IsSubscriptionEligible: true })
                await SelectTenantAsync(joined);
        }
        catch (Exception exception)
        {
            Snackbar.Add($"{L["Error"]}: {exception.Message}", Severity.Error);
        }
    }

    private async Task DeclineInvitation(TenantInvitationDto invitation)
    {
        try
        {
            var service = Services.GetService<ITenantInvitationService>();
            var declined = HostMode.IsHybrid
                ? await OnlineOnboarding.RespondToInvitationAsync(invitation.Id, false)
                : service is not null
                  && (await service.DeclineAsync(invitation.Id, Session.CurrentUser!.Id)).Valid;
            // Refreshes invitations so one that can no longer be answered disappears.
            if (!declined)
            {
                Snackbar.Add(L["InvitationUnavailable"], Severity.Warning);
                await LoadPendingInvitationsAsync();
                return;
            }

            Snackbar.Add(L["InvitationDeclined"], Severity.Success);
            await LoadPendingInvitationsAsync();
        }
        catch (Exception exception)
        {
            Snackbar.Add($"{L["Error"]}: {exception.Message}", Severity.Error);
        }
    }
}
