/*
 * Turns an authenticated clinic account into a session: an access token plus a refresh token, both
 * bound to one tenant. It covers password and external sign-in, registration, refresh, tenant
 * switching, logout and web handoff. Credential and membership lookups go to IAuthService,
 * refresh-token families to IClientSessionStore, and access tokens to IClientAccessTokenIssuer.
 * Before a tenant-bound session is issued, the subscription check runs and writes setup and
 * eligibility flags onto the TenantDto in place, and TenantAccessor is set to that tenant.
 * Accounts with unverified email, no usable tenant, or a tenant still in setup get an onboarding
 * token with no refresh token instead.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public sealed class ClientSessionService : IClientSessionService
{
    private readonly ClinicDbContext _context;
    private readonly TenantAccessor _tenantAccessor;
    private readonly IAuthService _authService;
    private readonly ITenantSubscriptionService _subscriptionService;
    private readonly IClientSessionStore _store;
    /// <summary>
    /// Issues access tokens. Tenant-bound tokens carry the refresh-token family id that
    /// SelectTenantAsync later compares against.
    /// </summary>
    private readonly IClientAccessTokenIssuer _accessTokenIssuer;
    private readonly IExternalSignInService _externalSignIn;

    public ClientSessionService(ClinicDbContext context, TenantAccessor tenantAccessor, IAuthService authService, ITenantSubscriptionService subscriptionService, IClientSessionStore store, IClientAccessTokenIssuer accessTokenIssuer, IExternalSignInService? externalSignIn = null)
    {
        // When no external sign-in service is injected, one is built over the same context with a
        // null second argument.
        _externalSignIn = externalSignIn ?? new ExternalSignInService(context, null);
        _context = context;
        _tenantAccessor = tenantAccessor;
        _authService = authService;
        _subscriptionService = subscriptionService;
        _store = store;
        _accessTokenIssuer = accessTokenIssuer;
    }

    public async Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        // A failed credential check is returned as is, with the auth service's own message. Only a
        // success that carries a user goes on to tenant choice and token issue.
        var authenticated = await _authService.LoginAsync(request);
        if (!authenticated.Success || authenticated.User == null)
        {
            return authenticated;
        }

        return await CompleteSignInAsync(authenticated, request, cancellationToken);
    }

    public async Task<LoginResponse> ExternalLoginAsync(ExternalLoginRequest request, CancellationToken cancellationToken = default)
    {
        // The app code and its verifier are redeemed for an account id. An invalid exchange stops
        // here with the exchange's own error text.
        var exchange = await _externalSignIn.RedeemAppCodeAsync(request.Code, request.CodeVerifier, cancellationToken);
        if (!exchange.Valid)
        {
            return Failure(exchange.GetErrorMessage());
        }

        // A null result for the redeemed id is reported as a disabled account.
        var user = await _authService.GetAccountByIdAsync(exchange.Response);
        if (user == null)
        {
            return Failure("User account is disabled");
        }

        // The rebuilt LoginRequest carries only the device id. With no TenantId or TenantKey,
        // CompleteSignInAsync always chooses the tenant automatically for external sign-in.
        return await CompleteSignInAsync(new LoginResponse { Success = true, Message = "Login successful", User = user }, new LoginRequest { DeviceId = request.DeviceId }, cancellationToken);
    }

    private async Task<LoginResponse> CompleteSignInAsync(LoginResponse authenticated, LoginRequest request, CancellationToken cancellationToken)
    {
        // User is non-null here because both callers check it first. Unverified email
        // short-circuits to onboarding before any tenant lookup.
        if (!authenticated.User!.EmailVerified)
        {
            return IssueOnboarding(authenticated.User);
        }

        // The memberships come back with their subscription flags already filled in by
        // GetAccessibleTenantsAsync, so the RequiresSetup test below sees real values.
        var memberships = await GetAccessibleTenantsAsync(authenticated.User.Id, cancellationToken);
        TenantDto? tenant;
        if (request.TenantId.HasValue || !string.IsNullOrWhiteSpace(request.TenantKey))
        {
            // When both an id and a key are given, both must match. The key is trimmed and
            // compared ignoring case, so a key of " North " selects a tenant whose key is "north".
            tenant = memberships.FirstOrDefault(t =>
                (!request.TenantId.HasValue || t.Id == request.TenantId.Value) &&
                (string.IsNullOrWhiteSpace(request.TenantKey) || string.Equals(t.Key, request.TenantKey.Trim(), StringComparison.OrdinalIgnoreCase)));
            if (tenant == null)
            {
                return Failure("You do not have access to this clinic.");
            }
        }
        else
        {
            // The first eligible tenant that needs no setup is preferred. Otherwise the first
            // membership is taken even if ineligible, and it then fails at the subscription check
            // below.
            tenant = memberships.FirstOrDefault(t => t.IsSubscriptionEligible && !t.RequiresSetup)
                ?? memberships.FirstOrDefault();
        }
        // Tenant is null only when the account has no memberships at all.
        if (tenant == null || tenant.RequiresSetup)
        {
            return IssueOnboarding(authenticated.User);
        }

        // The chosen tenant is checked again. This overwrites the flags set during the membership
        // pass and returns the failure reason, if any.
        var subscriptionError = await ApplySubscriptionAccessAsync(tenant, cancellationToken);
        if (subscriptionError != null)
        {
            return Failure(subscriptionError);
        }

        // The accessor is set before issuing so that later work in the same request sees the
        // chosen tenant.
        _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
        return await IssueSessionAsync(authenticated.User.Id, tenant, request.DeviceId, authenticated.Message, cancellationToken);
    }

    public async Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only before registration starts; the auth call itself receives
        // no token.
        cancellationToken.ThrowIfCancellationRequested();

        var registered = await _authService.RegisterAsync(request);
        // A successful registration never yields a tenant session, only an onboarding token,
        // because the new account has not yet verified its email or joined a clinic.
        return registered.Success && registered.User != null
            ? IssueOnboarding(registered.User)
            : registered;
    }

    public async Task<LoginResponse> SelectOnboardingTenantAsync(Guid userId, TenantSelectionRequest request, CancellationToken cancellationToken = default)
    {
        // Entry point for a holder of an onboarding token. Unlike SelectTenantAsync, no
        // refresh-token family is required.
        var emailVerified = await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, userId, cancellationToken);
        if (!emailVerified)
        {
            return Failure("Verify your email before you create, join or enter a clinic");
        }

        var tenant = await GetTenantAsync(request.TenantId, cancellationToken);
        var user = tenant == null ? null : await _authService.GetUserForTenantAsync(userId, tenant.Id);
        if (tenant == null || user == null)
        {
            return Failure("You do not have access to this clinic.");
        }

        // The check must run before the RequiresSetup test, because MapTenant leaves the setup and
        // eligibility flags at their defaults and only this call fills them.
        var subscriptionError = await ApplySubscriptionAccessAsync(tenant, cancellationToken);
        // This test comes before the error test because an eligible tenant in setup makes the
        // check return the setup message. An administrator gets an onboarding token naming the
        // tenant, while other members are refused.
        if (tenant.RequiresSetup && tenant.IsSubscriptionEligible)
        {
            return user.Roles.Contains("Administrator")
                ? IssueOnboarding(user, tenant)
                : Failure("The clinic owner must finish clinic setup before you can enter.");
        }
        if (subscriptionError != null)
        {
            return Failure(subscriptionError);
        }

        _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
        return await IssueSessionAsync(userId, tenant, request.DeviceId, "Clinic selected", cancellationToken);
    }

    // Issues an onboarding access token that is not bound to a tenant and
    // has no refresh-token family.
    private LoginResponse IssueOnboarding(UserDto user, TenantDto? tenant = null)
    {
        var issued = _accessTokenIssuer.IssueOnboarding(user);
        return new LoginResponse
        {
            Success = true,
            RequiresOnboarding = true,
            User = user,
            Tenant = tenant,
            Token = issued.Token,
            AccessTokenExpiresAt = issued.ExpiresAt,
            Message = "Create a clinic, accept an invitation, or finish clinic setup."
        };
    }

    public async Task<LoginResponse> RefreshAsync(RefreshSessionRequest request, CancellationToken cancellationToken = default)
    {
        // Rotation consumes the presented refresh token and yields a successor grant. A replay
        // gets a distinct message from an invalid or expired token.
        var rotation = await _store.RotateRefreshTokenAsync(request.RefreshToken, request.DeviceId, cancellationToken);
        if (rotation.Status != RefreshTokenRotationStatus.Rotated || rotation.Grant == null)
        {
            return Failure(rotation.Status == RefreshTokenRotationStatus.ReplayDetected
                ? "The session was revoked because a refresh token was replayed."
                : "The refresh token is invalid or expired.");
        }

        var grant = rotation.Grant;
        var tenant = await GetTenantAsync(grant.TenantId, cancellationToken);
        var user = tenant == null
            ? null
            : await _authService.GetUserForTenantAsync(grant.UserId, grant.TenantId);
        // The subscription check runs even when the membership lookup returned null, but the flags
        // it sets are then discarded with the failure.
        var subscriptionError = tenant == null ? "Tenant is not available" : await ApplySubscriptionAccessAsync(tenant, cancellationToken);
        if (tenant == null || user == null || subscriptionError != null)
        {
            // Any failure after a successful rotation revokes the whole family, so the successor
            // token just produced cannot be used either.
            await _store.RevokeFamilyAsync(grant.FamilyId, "Membership, account, tenant, or subscription is no longer active", cancellationToken);
            return Failure(subscriptionError ?? "The session is no longer authorized.");
        }

        _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
        await _authService.RecordSignInAsync(user.Id);
        // The rotated grant is reused as is. No new family is issued on refresh, and its refresh
        // token is handed back to the client.
        return CompleteResponse(user, tenant, grant, "Session refreshed");
    }

    public async Task<LoginResponse> SelectTenantAsync(Guid userId, Guid? currentFamilyId, TenantSelectionRequest request, CancellationToken cancellationToken = default)
    {
        // A session-free access token carries no family claim; tenant exchange
        // must never fall back to revoke-all or treat "no family" as trusted.
        if (!currentFamilyId.HasValue || currentFamilyId.Value == Guid.Empty)
        {
            return Failure("The access token is not bound to an active refresh-token family.");
        }

        var emailVerified = await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, userId, cancellationToken);
        if (!emailVerified)
        {
            return Failure("Verify your email before you create, join or enter a clinic");
        }

        var tenant = await GetTenantAsync(request.TenantId, cancellationToken);
        // Membership is looked up with the requested tenant id, not the id stored on the loaded
        // row; GetTenantAsync only returns a row whose id matches, so both are the same.
        var user = tenant == null ? null : await _authService.GetUserForTenantAsync(userId, request.TenantId);
        if (tenant == null || user == null)
        {
            return Failure("You do not have access to this tenant.");
        }

        var subscriptionError = await ApplySubscriptionAccessAsync(tenant, cancellationToken);
        // For an administrator of an eligible tenant in setup, the subscription error is the setup
        // message. It is tolerated so the switch can end in onboarding for that tenant.
        var needsSetup = tenant.RequiresSetup && tenant.IsSubscriptionEligible && user.Roles.Contains("Administrator");
        if (subscriptionError != null && !needsSetup)
        {
            return Failure(subscriptionError);
        }

        _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
        if (string.IsNullOrWhiteSpace(request.RefreshToken))
        {
            return Failure("The current refresh token is required to change tenants.");
        }

        // Rotating here, rather than just reading the token, means the presented refresh token is
        // spent whatever the outcome below.
        var rotation = await _store.RotateRefreshTokenAsync(request.RefreshToken, request.DeviceId, cancellationToken);
        if (rotation.Status != RefreshTokenRotationStatus.Rotated || rotation.Grant == null)
        {
            return Failure(rotation.Status == RefreshTokenRotationStatus.ReplayDetected
                ? "The session was revoked because a refresh token was replayed."
                : "The current refresh token is invalid or expired.");
        }

        var currentGrant = rotation.Grant;
        // Both the user and the family must match the access token's claims. On a mismatch, the
        // family of the presented refresh token is revoked, not the caller's.
        if (currentGrant.UserId != userId || currentGrant.FamilyId != currentFamilyId.Value)
        {
            await _store.RevokeFamilyAsync(currentGrant.FamilyId, "Tenant exchange session binding mismatch", cancellationToken);
            return Failure("The current refresh token does not belong to this session.");
        }

        // The old family is revoked on both paths. After an onboarding result, the caller holds no
        // refresh token at all.
        await _store.RevokeFamilyAsync(currentGrant.FamilyId, "Tenant changed", cancellationToken);
        if (needsSetup)
        {
            return IssueOnboarding(user, tenant);
        }

        // A new family is started for the new tenant, passing the current grant's expiry, where
        // IssueSessionAsync passes null.
        var grant = await _store.IssueRefreshTokenAsync(userId, tenant.Id, request.DeviceId, cancellationToken, currentGrant.ExpiresAt);
        return CompleteResponse(user, tenant, grant, "Tenant selected");
    }

    public async Task<List<TenantDto>> GetAccessibleTenantsAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // Each returned DTO is updated in place by the subscription check. Its error strings are
        // discarded and only the flags are kept, so ineligible tenants stay in the list.
        var tenants = await _authService.GetAccessibleTenantsAsync(userId);
        foreach (var tenant in tenants)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await ApplySubscriptionAccessAsync(tenant, cancellationToken);
        }

        return tenants;
    }

    public async Task LogoutAsync(Guid userId, Guid? currentFamilyId, LogoutRequest request, CancellationToken cancellationToken = default)
    {
        // The token and the family are revoked independently; either is skipped when absent, and
        // the auth service logout always runs.
        if (!string.IsNullOrWhiteSpace(request.RefreshToken))
        {
            await _store.RevokeRefreshTokenAsync(request.RefreshToken, userId, "User logged out", cancellationToken);
        }

        if (currentFamilyId.HasValue)
        {
            await _store.RevokeFamilyAsync(currentFamilyId.Value, "User logged out", cancellationToken);
        }

        await _authService.LogoutAsync();
    }

    public async Task<WebHandoffGrant?> CreateWebHandoffAsync(Guid userId, Guid tenantId, string returnPath, CancellationToken cancellationToken = default)
    {
        var tenant = await GetTenantAsync(tenantId, cancellationToken);
        var user = tenant == null ? null : await _authService.GetUserForTenantAsync(userId, tenantId);
        // Every failure, including a tenant still in setup (which yields the setup message),
        // returns null with no reason.
        if (tenant == null || user == null || await ApplySubscriptionAccessAsync(tenant, cancellationToken) != null)
        {
            return null;
        }

        return await _store.IssueWebHandoffAsync(userId, tenantId, returnPath, cancellationToken);
    }

    private async Task<LoginResponse> IssueSessionAsync(Guid userId, TenantDto tenant, string? deviceId, string? message, CancellationToken cancellationToken)
    {
        // The user is re-read for the tenant so the returned user and the access token reflect
        // that tenant's membership rather than the login-time user.
        var user = await _authService.GetUserForTenantAsync(userId, tenant.Id);
        if (user == null)
        {
            return Failure("The user is not a member of this tenant.");
        }

        var grant = await _store.IssueRefreshTokenAsync(user.Id, tenant.Id, deviceId, cancellationToken, null);
        return CompleteResponse(user, tenant, grant, message ?? "Login successful");
    }

    private LoginResponse CompleteResponse(UserDto user, TenantDto tenant, RefreshTokenGrant grant, string message)
    {
        // The access token embeds the grant's family id; the refresh token and both expiry times
        // are copied into the response.
        var accessToken = _accessTokenIssuer.Issue(user, tenant, grant.FamilyId);
        return new LoginResponse
        {
            Success = true,
            Message = message,
            User = user,
            Tenant = tenant,
            Token = accessToken.Token,
            RefreshToken = grant.Token,
            AccessTokenExpiresAt = accessToken.ExpiresAt,
            RefreshTokenExpiresAt = grant.ExpiresAt
        };
    }

    private async Task<TenantDto?> GetTenantAsync(Guid tenantId, CancellationToken cancellationToken)
    {
        // IgnoreQueryFilters bypasses any global filters on the context, so only the explicit
        // active and not-deleted conditions decide. AsNoTracking suits a row that is only mapped
        // to a DTO.
        var tenant = await _context.Tenants
            .IgnoreQueryFilters()
            .AsNoTracking()
            .FirstOrDefaultAsync(item => item.Id == tenantId && item.IsActive && !item.IsDeleted, cancellationToken);
        return tenant == null ? null : MapTenant(tenant);
    }

    private async Task<string?> ApplySubscriptionAccessAsync(TenantDto tenant, CancellationToken cancellationToken)
    {
        // Both fields are reset first, so a failed validation leaves the tenant ineligible with no
        // expiry; RequiresSetup keeps its previous value in that case.
        tenant.IsSubscriptionEligible = false;
        tenant.SubscriptionAccessExpiresAt = null;
        var access = await _subscriptionService.GetAccessStatusAsync(tenant.Id, cancellationToken);
        if (!access.Valid || access.Response == null)
        {
            return "The tenant subscription could not be validated.";
        }

        tenant.RequiresSetup = access.Response.RequiresSetup;
        tenant.IsSubscriptionEligible = access.Response.IsEligible;
        tenant.SubscriptionAccessExpiresAt = access.Response.AccessExpiresAt;
        // A tenant that is eligible but in setup returns the setup message as an error. A caller
        // wanting onboarding must test the flags rather than the returned string.
        if (tenant.RequiresSetup && tenant.IsSubscriptionEligible)
        {
            tenant.AccessMessage = "Finish clinic setup to continue.";
            return tenant.AccessMessage;
        }

        // Null means eligible and not in setup. An ineligible tenant returns the service's reason,
        // or the generic text when that reason is null.
        return access.Response.IsEligible ? null : access.Response.Reason ?? "This clinic's subscription is not active.";
    }

    /// <summary>
    /// Subscription, setup and message fields keep their defaults until
    /// ApplySubscriptionAccessAsync runs.
    /// </summary>
    private static TenantDto MapTenant(Data.Models.Tenant tenant) => new()
    {
        Id = tenant.Id,
        Key = tenant.Key,
        Name = tenant.Name,
        Description = tenant.Description,
        IsActive = tenant.IsActive
    };

    private static LoginResponse Failure(string message) => new() { Success = false, Message = message };
}
