// Stands in for Google's OAuth 2.0 sign-in as the ASP.NET Google handler (GoogleDefaults) calls it:
// the authorization endpoint (https://accounts.google.com/o/oauth2/v2/auth → /o/oauth2/v2/auth),
// where the user picks an account and is sent back to redirect_uri with ?code=…&state=…; the token
// endpoint (https://oauth2.googleapis.com/token → /token), where the server trades the code, once,
// for an access token with its client secret and PKCE verifier; and the userinfo endpoint
// (https://www.googleapis.com/oauth2/v3/userinfo → /oauth2/v3/userinfo), which answers the bearer
// with sub, email, email_verified, name, given_name and family_name. Nobody is signed in by itself:
// the authorization page shows a small form where a test user (email, name) is entered, or a test
// call (POST /_test/google/next-user) picks the user the next authorization request returns with.
// The same email always gets the same sub.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static ValmeRex.OutsideServices.StandInJson;

namespace ValmeRex.OutsideServices.Google;

public sealed class GoogleOAuthStandIn
{
    /// <summary>A Google account as the stand-in reports it.</summary>
    public sealed record GoogleUser(string Email, string? Name, bool EmailVerified = true);

    private sealed record Grant(string ClientId, string RedirectUri, string? CodeChallenge, string? ChallengeMethod, GoogleUser User, string Sub);

    private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromSeconds(3599);

    private readonly OutsideServicesOptions _options;
    private readonly object _gate = new();
    private readonly Dictionary<string, string> _subjects = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Grant> _codes = [];
    private readonly Dictionary<string, (Grant Grant, DateTime Expires)> _tokens = [];
    private GoogleUser? _nextUser;

    public GoogleOAuthStandIn(OutsideServicesOptions options)
    {
        _options = options;
    }

    /// <summary>The account the next authorization request signs in without showing the page.</summary>
    public void SelectNextUser(GoogleUser user)
    {
        lock (_gate) _nextUser = user;
    }

    public void Map(IEndpointRouteBuilder app)
    {
        app.MapGet("/o/oauth2/v2/auth", (HttpRequest request) => Authorize(request, request.Query.ToDictionary(p => p.Key, p => p.Value.ToString())));
        app.MapPost("/o/oauth2/v2/auth", async (HttpRequest request) =>
            Authorize(request, (await request.ReadFormAsync()).ToDictionary(p => p.Key, p => p.Value.ToString())));
        app.MapPost("/token", TokenAsync);
        app.MapGet("/oauth2/v3/userinfo", UserInfo);

        app.MapPost("/_test/google/next-user", (GoogleUser user) =>
        {
            SelectNextUser(user);
            return Results.Json(new { user.Email, sub = SubjectOf(user.Email) });
        });
    }

    /// <summary>
    /// Checks the client and its redirect URI (errors are shown, never redirected, as Google does), then
    /// returns to the redirect URI with a code for the chosen user, or shows the page to choose one.
    /// </summary>
    private IResult Authorize(HttpRequest request, Dictionary<string, string> p)
    {
        var clientId = p.GetValueOrDefault("client_id") ?? string.Empty;
        var redirectUri = p.GetValueOrDefault("redirect_uri") ?? string.Empty;
        if (clientId.Length == 0 || (_options.GoogleClientId.Length > 0 && clientId != _options.GoogleClientId))
            return ErrorPage("invalid_client", "The OAuth client was not found.", 401);
        if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var back) || (back.Scheme != "http" && back.Scheme != "https") ||
            (_options.GoogleRedirectUri.Length > 0 && redirectUri != _options.GoogleRedirectUri))
            return ErrorPage("redirect_uri_mismatch", "The redirect URI in the request does not match the ones authorized for the OAuth client.", 400);
        if (p.GetValueOrDefault("response_type") != "code")
            return ErrorPage("unsupported_response_type", "Only response_type=code is served.", 400);
        var method = p.GetValueOrDefault("code_challenge_method");
        if (p.GetValueOrDefault("code_challenge") is { Length: > 0 } && method is not (null or "S256" or "plain"))
            return ErrorPage("invalid_request", "Invalid code_challenge_method.", 400);

        GoogleUser? user;
        lock (_gate)
        {
            user = _nextUser;
            _nextUser = null;
        }
        if (user is null && p.GetValueOrDefault("email") is { Length: > 0 } email)
            user = new GoogleUser(email.Trim(), p.GetValueOrDefault("name"), p.GetValueOrDefault("email_verified") != "false");
        if (user is null)
            return ChooserPage(p);

        var code = NewId("4/0A", 60);
        lock (_gate)
            _codes[code] = new Grant(clientId, redirectUri, p.GetValueOrDefault("code_challenge"), method ?? "plain", user, SubjectOf(user.Email));
        var query = QueryString.Create(new Dictionary<string, string?>
        {
            ["state"] = p.GetValueOrDefault("state"),
            ["code"] = code,
            ["scope"] = p.GetValueOrDefault("scope"),
            ["authuser"] = "0",
            ["prompt"] = "consent"
        }.Where(f => f.Value is not null));
        return Results.Redirect(redirectUri + (back.Query.Length > 0 ? "&" + query.Value![1..] : query.Value));
    }

    /// <summary>The account chooser: a form posting the request back with the test user's email and name.</summary>
    private static IResult ChooserPage(Dictionary<string, string> p)
    {
        var hidden = string.Concat(p.Select(f => $"<input type=\"hidden\" name=\"{Html(f.Key)}\" value=\"{Html(f.Value)}\">"));
        var page = "<h1>Sign in with Google (local stand-in)</h1>" +
                   $"<form method=\"post\" action=\"/o/oauth2/v2/auth\">{hidden}" +
                   "<p><label>Email <input name=\"email\" type=\"email\" required></label></p>" +
                   "<p><label>Name <input name=\"name\"></label></p>" +
                   "<p><label><input name=\"email_verified\" type=\"checkbox\" value=\"true\" checked> Email verified</label>" +
                   "<input name=\"email_verified\" type=\"hidden\" value=\"false\"></p>" +
                   "<button>Continue</button></form>";
        return Results.Content($"<!doctype html><html><body>{page}</body></html>", "text/html; charset=utf-8");
    }

    private static IResult ErrorPage(string error, string description, int status) =>
        Results.Content($"<!doctype html><html><body><h1>Error {status}: {Html(error)}</h1><p>{Html(description)}</p></body></html>",
            "text/html; charset=utf-8", statusCode: status);

    /// <summary>
    /// The authorization-code exchange (form-encoded): the client's id and secret, the code (usable once),
    /// the same redirect URI and, when a challenge was sent, the PKCE verifier.
    /// </summary>
    private async Task<IResult> TokenAsync(HttpRequest request)
    {
        if (!request.HasFormContentType)
            return TokenError("invalid_request", "Expected an application/x-www-form-urlencoded body.");
        var form = await request.ReadFormAsync();
        var clientId = form["client_id"].ToString();
        var secret = form["client_secret"].ToString();
        if (clientId.Length == 0 || secret.Length == 0 ||
            (_options.GoogleClientId.Length > 0 && clientId != _options.GoogleClientId) ||
            (_options.GoogleClientSecret.Length > 0 && secret != _options.GoogleClientSecret))
            return TokenError("invalid_client", "Unauthorized", StatusCodes.Status401Unauthorized);
        if (form["grant_type"] != "authorization_code")
            return TokenError("unsupported_grant_type", "Invalid grant_type: " + form["grant_type"]);

        Grant? grant;
        lock (_gate)
        {
            if (_codes.Remove(form["code"].ToString(), out grant) && grant.ClientId == clientId && grant.RedirectUri == form["redirect_uri"])
            {
                if (grant.CodeChallenge is { Length: > 0 } challenge && challenge != Challenge(form["code_verifier"].ToString(), grant.ChallengeMethod))
                    return TokenError("invalid_grant", "Invalid code verifier.");
                var accessToken = NewId("ya29.a0", 80);
                _tokens[accessToken] = (grant, DateTime.UtcNow + AccessTokenLifetime);
                return Json(new JsonObject
                {
                    ["access_token"] = accessToken,
                    ["expires_in"] = (int)AccessTokenLifetime.TotalSeconds,
                    ["scope"] = "openid https://www.googleapis.com/auth/userinfo.email https://www.googleapis.com/auth/userinfo.profile",
                    ["token_type"] = "Bearer"
                });
            }
        }
        return TokenError("invalid_grant", "Bad Request");
    }

    private static string Challenge(string verifier, string? method) => method == "S256"
        ? Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_')
        : verifier;

    private static IResult TokenError(string error, string description, int status = StatusCodes.Status400BadRequest) =>
        Json(new JsonObject { ["error"] = error, ["error_description"] = description }, status);

    private IResult UserInfo(HttpRequest request)
    {
        var auth = request.Headers.Authorization.ToString();
        var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : string.Empty;
        Grant grant;
        lock (_gate)
        {
            if (!_tokens.TryGetValue(token, out var issued) || issued.Expires <= DateTime.UtcNow)
                return Json(new JsonObject { ["error"] = "invalid_request", ["error_description"] = "Invalid Credentials" }, StatusCodes.Status401Unauthorized);
            grant = issued.Grant;
        }

        var user = grant.User;
        var name = string.IsNullOrWhiteSpace(user.Name) ? null : user.Name.Trim();
        var body = new JsonObject { ["sub"] = grant.Sub };
        if (name is not null)
        {
            var parts = name.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            body["name"] = name;
            body["given_name"] = parts[0];
            if (parts.Length > 1)
                body["family_name"] = parts[1];
        }
        body["email"] = user.Email;
        body["email_verified"] = user.EmailVerified;
        return Json(body);
    }

    /// <summary>The account's stable Google id (21 digits), one per email.</summary>
    private string SubjectOf(string email)
    {
        lock (_gate)
        {
            if (!_subjects.TryGetValue(email, out var sub))
                _subjects[email] = sub = NewNumericId(21);
            return sub;
        }
    }
}
