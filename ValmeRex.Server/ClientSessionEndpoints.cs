/*
 * Maps the client-session API in three tiers. Sign-in, registration, refresh and password-reset
 * routes are anonymous. One group needs a bearer that names a tenant, and an onboarding group
 * accepts any bearer. Handlers read the user, tenant and session-family ids from the bearer's
 * claims and pass them to the session, invitation, tenant or email service. The helpers at the end
 * turn each LoginResponse or OperationResult into an HTTP result. AddClientSessionPolicies must
 * register the two policy names that the groups require before requests arrive.
 */
using System.Security.Claims;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.Options;

namespace ValmeRex.Server;

/// <summary>
/// The api/client-session routes that 002's ClientSessionManager calls. Sign-in routes answer a
/// failed LoginResponse with 401, which the client reads as a normal credential failure; a refused
/// clinic choice answers 200 with the failed LoginResponse, since the client takes a 401 there for
/// an expired access token (it refreshes and retries).
/// </summary>
public static class ClientSessionEndpoints
{
    public static void MapClientSessionEndpoints(this IEndpointRouteBuilder app)
    {
        // Antiforgery is turned off for this group and every group built from it, so the
        // pipeline's UseAntiforgery does not ask these JSON posts for a form token.
        var api = app.MapGroup("/api/client-session").DisableAntiforgery();

        // Each sign-in route passes the service's LoginResponse to SignInResult, so success and
        // failure share one body shape and differ only in status, 200 or 401.
        api.MapPost("login", async (LoginRequest request, IClientSessionService sessions, CancellationToken ct) =>
            SignInResult(await sessions.LoginAsync(request, ct)));
        api.MapPost("register", async (RegisterRequest request, IClientSessionService sessions, CancellationToken ct) =>
            SignInResult(await sessions.RegisterAsync(request, ct)));
        api.MapPost("external-login", async (ExternalLoginRequest request, IClientSessionService sessions, CancellationToken ct) =>
            SignInResult(await sessions.ExternalLoginAsync(request, ct)));
        api.MapPost("refresh", async (RefreshSessionRequest request, IClientSessionService sessions, CancellationToken ct) =>
            SignInResult(await sessions.RefreshAsync(request, ct)));
        // Reports true only when the Google section is configured, which is the same condition
        // under which ServerSetup registers the Google handler.
        api.MapGet("sign-in-options", (IOptions<GoogleSignInOptions> google) =>
            new SignInOptionsResponse { Google = google.Value.IsConfigured });
        // Culture falls back to "en". The answer is always 200 with an AccountEmailResponse whose
        // Success carries the outcome.
        api.MapPost("password-reset", async (PasswordResetRequest request, IAccountEmailService emails, CancellationToken ct) =>
            EmailResult(await emails.RequestPasswordResetAsync(request.Email, request.Culture ?? "en", ct)));

        // The empty prefix keeps these routes at the group's own paths while adding the policy
        // that demands a TenantId claim, so an onboarding token without one is turned away.
        var session = api.MapGroup("").RequireAuthorization(TenantSession);
        session.MapGet("tenants", async (ClaimsPrincipal user, IClientSessionService sessions, CancellationToken ct) =>
            await sessions.GetAccessibleTenantsAsync(UserId(user), ct));
        // FamilyId is null when the bearer carries no parseable SessionFamilyId, and the service
        // receives that null as is.
        session.MapPost("select-tenant", async (TenantSelectionRequest request, ClaimsPrincipal user, IClientSessionService sessions, CancellationToken ct) =>
            Results.Ok(await sessions.SelectTenantAsync(UserId(user), FamilyId(user), request, ct)));
        // Answers 204 whatever the service did, since nothing from LogoutAsync is read.
        session.MapPost("logout", async (LogoutRequest request, ClaimsPrincipal user, IClientSessionService sessions, CancellationToken ct) =>
        {
            await sessions.LogoutAsync(UserId(user), FamilyId(user), request, ct);
            return Results.NoContent();
        });
        session.MapPost("handoff", async (WebHandoffTicketRequest request, ClaimsPrincipal user, IClientSessionService sessions, CancellationToken ct) =>
        {
            // The ticket is escaped before being appended to WebSessionEndpoints.HandoffPath, so
            // characters such as '+', '/' or '&' in it reach the redemption route intact. A null
            // grant gives 401.
            var grant = await sessions.CreateWebHandoffAsync(UserId(user), TenantId(user), request.ReturnPath, ct);
            return grant is null
                ? Results.Unauthorized()
                : Results.Ok(new WebHandoffTicketResponse { RedemptionUrl = WebSessionEndpoints.HandoffPath + Uri.EscapeDataString(grant.Ticket) });
        });

        // Any authenticated bearer passes, including one without a TenantId claim.
        var onboarding = api.MapGroup("onboarding").RequireAuthorization(AnyBearer);
        onboarding.MapGet("tenants", async (ClaimsPrincipal user, IClientSessionService sessions, CancellationToken ct) =>
            await sessions.GetAccessibleTenantsAsync(UserId(user), ct));
        onboarding.MapPost("select-tenant", async (TenantSelectionRequest request, ClaimsPrincipal user, IClientSessionService sessions, CancellationToken ct) =>
            Results.Ok(await sessions.SelectOnboardingTenantAsync(UserId(user), request, ct)));
        // A missing account gives 404 instead of a null body.
        onboarding.MapGet("account", async (ClaimsPrincipal user, IAuthService auth) =>
            await auth.GetAccountByIdAsync(UserId(user)) is { } account ? Results.Ok(account) : Results.NotFound());
        // The verification mail goes to the account named by the token's user id, not to an
        // address in the body.
        onboarding.MapPost("email-verification", async (EmailVerificationRequest request, ClaimsPrincipal user, IAccountEmailService emails, CancellationToken ct) =>
            EmailResult(await emails.SendVerificationAsync(UserId(user), request.Culture ?? "en", ct)));
        // The service answers null for a clinic it refuses (details not valid, key taken, email not verified).
        onboarding.MapPost("tenants", async (TenantCreateDto request, ClaimsPrincipal user, ITenantService tenants) =>
            await tenants.CreateTenantAsync(request, UserId(user)) is { } created
                ? Results.Ok(created)
                : Results.BadRequest(new { success = false, message = "Unable to create the clinic. Check its name, and that no other clinic uses its key" }));
        onboarding.MapGet("invitations", async (ClaimsPrincipal user, ITenantInvitationService invitations, CancellationToken ct) =>
            Value(await invitations.GetPendingForUserAsync(UserId(user), ct)));
        // The body is the bare Valid flag, true or false, always with 200 and no error message.
        onboarding.MapPost("invitations/{id:guid}/accept", async (Guid id, ClaimsPrincipal user, ITenantInvitationService invitations, CancellationToken ct) =>
            (await invitations.AcceptAsync(id, UserId(user), ct)).Valid);
        onboarding.MapPost("invitations/{id:guid}/decline", async (Guid id, ClaimsPrincipal user, ITenantInvitationService invitations, CancellationToken ct) =>
            (await invitations.DeclineAsync(id, UserId(user), ct)).Valid);
        // Only the token is read, not the signed-in user, so any bearer can preview an invitation
        // it holds the token for.
        onboarding.MapPost("invitations/preview", async (InvitationTokenRequest request, ITenantInvitationService invitations, CancellationToken ct) =>
            InvitationResult(await invitations.PreviewAsync(request.Token, ct)));
        onboarding.MapPost("invitations/accept-link", async (InvitationTokenRequest request, ClaimsPrincipal user, ITenantInvitationService invitations, CancellationToken ct) =>
            InvitationResult(await invitations.AcceptLinkAsync(request.Token, UserId(user), ct)));
        // ValmeRexProfileService is resolved inside the action, so its first resolution in this
        // request happens after ForOwnTenantAsync has set the TenantAccessor. The three reads run
        // one after another on the same request scope.
        onboarding.MapGet("tenants/{id:guid}/setup", async (Guid id, ClaimsPrincipal user, IServiceProvider services, CancellationToken ct) =>
            await ForOwnTenantAsync(id, user, services, async () => Results.Ok(new ClinicSetupDto
            {
                Profile = await services.GetRequiredService<ValmeRexProfileService>().GetCurrentProfileAsync(ct),
                ClinicTypes = (await services.GetRequiredService<ValmeRexProfileService>().GetClinicTypesAsync(ct)).ToList(),
                Templates = (await services.GetRequiredService<ValmeRexProfileService>().GetExaminationTemplatesAsync(ct)).ToList()
            }), ct));
        // The save runs only after the tenant check, and Value turns the service's result into 200
        // with the saved profile or 400 with its message.
        onboarding.MapPut("tenants/{id:guid}/setup", async (Guid id, ClinicProfileCreateUpdateDto request, ClaimsPrincipal user, IServiceProvider services, CancellationToken ct) =>
            await ForOwnTenantAsync(id, user, services, async () =>
                Value(await services.GetRequiredService<ValmeRexProfileService>().SaveProfileAsync(request, ct)), ct));
    }

    /// <summary>Requires a bearer that names a tenant (a full client session).</summary>
    private const string TenantSession = "ClientTenantSession";

    /// <summary>Requires any bearer: a full session or a setup-only onboarding token.</summary>
    private const string AnyBearer = "ClientBearer";

    /// <summary>
    /// Both policies authenticate only with the bearer scheme, so a web cookie never satisfies
    /// them. TenantSession adds the TenantId claim that separates a full session from an onboarding
    /// token.
    /// </summary>
    public static void AddClientSessionPolicies(this Microsoft.AspNetCore.Authorization.AuthorizationOptions options)
    {
        options.AddPolicy(AnyBearer, p => p.AddAuthenticationSchemes(ServerSetup.BearerScheme).RequireAuthenticatedUser());
        options.AddPolicy(TenantSession, p => p.AddAuthenticationSchemes(ServerSetup.BearerScheme).RequireAuthenticatedUser().RequireClaim("TenantId"));
    }

    /// <summary>
    /// Runs the setup call with the tenant set, only for a tenant that the signed-in user may open.
    /// </summary>
    private static async Task<IResult> ForOwnTenantAsync(Guid tenantId, ClaimsPrincipal user, IServiceProvider services, Func<Task<IResult>> action, CancellationToken ct)
    {
        // Access is decided by the same tenant list the client is shown. An id outside that list
        // gets 403 even if such a tenant exists.
        var tenants = await services.GetRequiredService<IClientSessionService>().GetAccessibleTenantsAsync(UserId(user), ct);
        var tenant = tenants.FirstOrDefault(t => t.Id == tenantId);
        if (tenant is null)
            return Results.Forbid();
        // This overrides, for the rest of the request, any tenant that TenantClaimMiddleware set
        // from the bearer's claims.
        services.GetRequiredService<TenantAccessor>().SetTenant(tenant.Id, tenant.Key);
        return await action();
    }

    /// <summary>
    /// Internal so other endpoint files can share it. The failed response is still serialised as
    /// JSON with status 401.
    /// </summary>
    internal static IResult SignInResult(LoginResponse response) =>
        response.Success ? Results.Ok(response) : Results.Json(response, statusCode: StatusCodes.Status401Unauthorized);

    /// <summary>
    /// Message stays null on success, so the client reads an error text only when Success is false.
    /// </summary>
    private static AccountEmailResponse EmailResult(OperationResult result) => new()
    {
        Success = result.Valid,
        Message = result.Valid ? null : result.GetErrorMessage()
    };

    /// <summary>
    /// Shared by the platform routes. For example, a Valid result gives 200 with Response as the
    /// body, and an invalid one gives 400 with {success: false, message}.
    /// </summary>
    internal static IResult Value<T>(OperationResult<T> result) =>
        result.Valid ? Results.Ok(result.Response) : Results.BadRequest(new { success = false, message = result.GetErrorMessage() });

    private static IResult InvitationResult(OperationResult<TenantInvitationPreviewDto> result) =>
        result.Valid
            ? Results.Ok(new InvitationTokenResponse { Success = true, Invitation = result.Response })
            : Results.BadRequest(new InvitationTokenResponse { Success = false, Message = result.GetErrorMessage() });

    /// <summary>
    /// A missing or non-Guid NameIdentifier yields Guid.Empty instead of throwing, and callers pass
    /// that value on to the services.
    /// </summary>
    internal static Guid UserId(ClaimsPrincipal user) =>
        Guid.TryParse(user.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : Guid.Empty;

    private static Guid TenantId(ClaimsPrincipal user) =>
        Guid.TryParse(user.FindFirst("TenantId")?.Value, out var id) ? id : Guid.Empty;

    /// <summary>
    /// Unlike the other two readers, this returns null rather than Guid.Empty when the claim is
    /// absent or malformed.
    /// </summary>
    private static Guid? FamilyId(ClaimsPrincipal user) =>
        Guid.TryParse(user.FindFirst("SessionFamilyId")?.Value, out var id) ? id : null;
}
