/*
 * Maps the platform-administration API. Login checks credentials, then both writes the server
 * cookie and issues a bearer carrying the same two claims, so either kind of session works
 * afterwards. Every other route passes through one endpoint filter that checks for the admin
 * claim. It then hands route values and bodies to the directory, plan, add-on and clinic-type
 * services. Most results go through ClientSessionEndpoints.Value and come back as 200 with the
 * response or 400 with the error message.
 */
using System.Security.Claims;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace ValmeRex.Server;

/// <summary>
/// The api/platform routes of the platform administrators: sign-in through
/// IPlatformAdminAuthService, which writes the server's cookie and answers a bearer, both carrying
/// the platform-admin claim; every other route requires that claim (401 without a session, 403 for
/// any other session), which clinic users never carry.
/// </summary>
public static class PlatformEndpoints
{
    /// <summary>
    /// The claim's value is the admin's id, and the filter tests only that the claim type is
    /// present.
    /// </summary>
    public const string PlatformAdminClaim = "valmerex/platform-admin";

    public static void MapPlatformEndpoints(this IEndpointRouteBuilder app)
    {
        // No authorization policy is set on this group, which is why login is reachable
        // anonymously and the filter below does the checking.
        var api = app.MapGroup("/api/platform").DisableAntiforgery();

        api.MapPost("login", async (PlatformAdminLoginRequest request, HttpContext http, IPlatformAdminAuthService auth,
            IOptions<JwtOptions> jwt, TimeProvider time, CancellationToken ct) =>
        {
            var response = await auth.LoginAsync(request, ct);
            // Both Success true and a non-null Admin are required. Anything else returns the
            // service's response with 401.
            if (response is not { Success: true, Admin: { } admin })
                return Results.Json(response, statusCode: StatusCodes.Status401Unauthorized);
            var claims = new List<Claim> { new(ClaimTypes.Name, admin.Username), new(PlatformAdminClaim, admin.Id.ToString()) };
            // The cookie identity is built with the cookie scheme as its authentication type, so
            // it counts as authenticated when the cookie is later read.
            await http.SignInAsync(ServerSetup.CookieScheme, new ClaimsPrincipal(new ClaimsIdentity(claims, ServerSetup.CookieScheme)));
            // The issuer is built here from the configured JwtOptions and the injected clock, and
            // it receives the same claim list as the cookie.
            var token = new JwtClientAccessTokenIssuer(jwt, time).IssuePlatformAdmin(claims);
            // The anonymous object adds Token and ExpiresAt beside the response's own fields.
            return Results.Ok(new { response.Success, response.Message, response.Admin, token.Token, token.ExpiresAt });
        });

        // The User comes from the default policy scheme, so a cookie or a bearer carrying
        // PlatformAdminClaim passes. An authenticated user without the claim gets 403, and an
        // anonymous request gets 401.
        var platform = api.MapGroup("").AddEndpointFilter(async (context, next) =>
            context.HttpContext.User.HasClaim(c => c.Type == PlatformAdminClaim) ? await next(context)
            : context.HttpContext.User.Identity?.IsAuthenticated == true ? Results.StatusCode(StatusCodes.Status403Forbidden)
            : Results.Unauthorized());

        platform.MapGet("clinics", async (IPlatformDirectoryService directory, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await directory.GetClinicsAsync(ct)));
        platform.MapGet("clinics/{id:guid}", async (Guid id, IPlatformDirectoryService directory, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await directory.GetClinicDetailAsync(id, ct)));
        platform.MapGet("users", async (IPlatformDirectoryService directory, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await directory.GetUsersAsync(ct)));

        platform.MapGet("plans", async (ISubscriptionPlanService plans, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await plans.GetAllAsync(ct)));
        platform.MapPost("plans", async (SubscriptionPlanDto request, ISubscriptionPlanService plans, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await plans.CreateAsync(request, ct)));
        platform.MapPut("plans/{id:guid}", async (Guid id, SubscriptionPlanDto request, ISubscriptionPlanService plans, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await plans.UpdateAsync(id, request, ct)));
        platform.MapDelete("plans/{id:guid}", async (Guid id, ISubscriptionPlanService plans, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await plans.DeleteAsync(id, ct)));
        // Takes no body. It publishes every plan through the plan service's Stripe call.
        platform.MapPost("plans/publish", async (ISubscriptionPlanService plans, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await plans.PublishToStripeAsync(ct)));

        platform.MapGet("add-ons", async (IAddOnService addOns, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await addOns.GetProductsAsync(ct)));
        platform.MapPut("add-ons/{id:guid}", async (Guid id, AddOnProductCreateUpdateDto request, IAddOnService addOns, CancellationToken ct) =>
        {
            // The route id overwrites any Id sent in the body, so the URL decides which product is
            // updated.
            request.Id = id;
            return ClientSessionEndpoints.Value(await addOns.UpdateProductAsync(request, ct));
        });
        platform.MapGet("clinics/{id:guid}/add-ons", async (Guid id, IAddOnService addOns, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await addOns.GetTenantAddOnsAsync(id, ct)));
        // A null ExpiresAt passes through to GrantAsync unchanged.
        platform.MapPost("clinics/{id:guid}/add-ons", async (Guid id, AddOnGrantRequest request, IAddOnService addOns, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await addOns.GrantAsync(id, request.AddOnProductId, request.ExpiresAt, request.Notes, ct)));
        // This route is keyed by the id passed to RevokeAsync and sits outside the clinics/{id}
        // paths.
        platform.MapDelete("tenant-add-ons/{id:guid}", async (Guid id, IAddOnService addOns, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await addOns.RevokeAsync(id, ct)));

        // The service's result is returned directly as JSON, without the Value wrapper.
        platform.MapGet("clinic-types", async (ValmeRexTypeModuleConfigurationService modules, CancellationToken ct) =>
            await modules.GetAllAsync(ct));
        // clinicType is parsed from the route segment, and enabledModules is bound from the JSON
        // body as a string array.
        platform.MapPut("clinic-types/{clinicType}", async (ClinicType clinicType, string[] enabledModules, ValmeRexTypeModuleConfigurationService modules, CancellationToken ct) =>
            ClientSessionEndpoints.Value(await modules.UpdateAsync(clinicType, enabledModules, ct)));
    }

    /// <summary>A hand grant of an add-on to a clinic; no ExpiresAt means no end date.</summary>
    public sealed record AddOnGrantRequest(Guid AddOnProductId, DateTime? ExpiresAt, string? Notes);
}
