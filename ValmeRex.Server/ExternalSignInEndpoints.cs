/*
 * Runs Google sign-in for two callers, the browser and the desktop app. Both start with a
 * challenge to Google, whose handler writes the External cookie and then returns to a completion
 * route. SignInExternalAsync reads that cookie once and links the identity to an account. The web
 * path then hands the account to WebSessionEndpoints.SignInAsync. The app path carries
 * redirect_uri, code_challenge and state through the round trip and redirects back with a one-time
 * code or an error.
 */
using System.Security.Claims;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authentication;

namespace ValmeRex.Server;

/// <summary>
/// Google sign-in. /auth/google signs the web user in with a cookie; /auth/google/app serves the
/// desktop client's PKCE flow and hands a one-time app code to its loopback redirect.
/// </summary>
public static class ExternalSignInEndpoints
{
    public const string ExternalScheme = "External";
    public const string EmailVerifiedClaim = "email_verified";

    public static void MapExternalSignInEndpoints(this IEndpointRouteBuilder app)
    {
        var auth = app.MapGroup("/auth/google").AllowAnonymous();

        // returnUrl defaults to "/" and is escaped, so its own query survives as a single value of
        // the completion URL.
        auth.MapGet("", (string? returnUrl) => Challenge("/auth/google/complete?returnUrl=" + Uri.EscapeDataString(returnUrl ?? "/")));
        // Failures redirect to /login with the message in googleError. Success passes the linked
        // account id to the web session sign-in.
        auth.MapGet("complete", async (string? returnUrl, HttpContext http, IExternalSignInService signIn, IAuthService authService, CancellationToken ct) =>
        {
            var result = await SignInExternalAsync(http, signIn, ct);
            if (!result.Valid)
                return Results.Redirect("/login?googleError=" + Uri.EscapeDataString(result.GetErrorMessage()));
            return await WebSessionEndpoints.SignInAsync(http, authService, result.Response, null, returnUrl);
        });

        // QueryString.Create encodes each value and starts with '?'. The [1..] drops that '?'
        // because the literal path already ends in one. A redirect_uri that IsAppRedirectUri
        // rejects gets 400 before any challenge.
        auth.MapGet("app", (string redirect_uri, string code_challenge, string state) =>
            ExternalSignInRedirects.IsAppRedirectUri(redirect_uri)
                ? Challenge("/auth/google/app/complete?" + QueryString.Create(new Dictionary<string, string?>
                {
                    ["redirect_uri"] = redirect_uri, ["code_challenge"] = code_challenge, ["state"] = state
                }).Value![1..])
                : Results.BadRequest());
        auth.MapGet("app/complete", async (string redirect_uri, string code_challenge, string state, HttpContext http, IExternalSignInService signIn, CancellationToken ct) =>
        {
            // Checked again because this completion URL, query included, can be requested directly
            // without passing the first route.
            if (!ExternalSignInRedirects.IsAppRedirectUri(redirect_uri))
                return Results.BadRequest();
            var result = await SignInExternalAsync(http, signIn, ct);
            // A code is issued only after a successful sign-in, and it is bound to the client's
            // code_challenge.
            var code = result.Valid ? await signIn.IssueAppCodeAsync(result.Response, code_challenge, ct) : null;
            // The error text comes from the code issue when one was attempted, otherwise from the
            // sign-in. For example, a failed sign-in redirects to
            // redirect_uri?error=...&state=..., with state echoed in both branches.
            var query = code is { Valid: true }
                ? new Dictionary<string, string?> { ["code"] = code.Response, ["state"] = state }
                : new Dictionary<string, string?> { ["error"] = code?.GetErrorMessage() ?? result.GetErrorMessage(), ["state"] = state };
            return Results.Redirect(redirect_uri + QueryString.Create(query));
        });
    }

    private static IResult Challenge(string redirectUri) =>
        Results.Challenge(new AuthenticationProperties { RedirectUri = redirectUri }, ["Google"]);

    /// <summary>Reads the identity Google returned and links it to an account.</summary>
    private static async Task<OperationResult<Guid>> SignInExternalAsync(HttpContext http, IExternalSignInService signIn, CancellationToken ct)
    {
        // The External cookie is read and then signed out at once, so each external identity
        // completes only one sign-in.
        var external = await http.AuthenticateAsync(ExternalScheme);
        await http.SignOutAsync(ExternalScheme);
        var principal = external.Principal;
        if (!external.Succeeded || principal is null)
            return OperationResult<Guid>.Failure("Google sign-in didn't finish. Try again");
        // A missing subject becomes an empty string. EmailVerified is true only when the claim's
        // text equals "true", ignoring case.
        return await signIn.SignInAsync(new ExternalIdentity(
            ExternalSignInService.GoogleProvider,
            principal.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty,
            principal.FindFirstValue(ClaimTypes.Email),
            string.Equals(principal.FindFirstValue(EmailVerifiedClaim), "true", StringComparison.OrdinalIgnoreCase),
            principal.FindFirstValue(ClaimTypes.Name)), ct);
    }
}
