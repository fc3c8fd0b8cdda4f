/*
 * Tests Google sign-in for the web and for the desktop app. It uses a second server on the
 * fixture's database, with its Google authorization, token and userinfo endpoints pointed at
 * server.Outside. InitializeAsync does the setup in order. It picks a port, switches the outside
 * service's Google options to this class's client and callback, and writes environment variables
 * that the host reads when it starts. It then starts a Kestrel-hosted factory and puts the shared
 * variables back. DisposeAsync restores the saved options and stops the server. Each test first
 * tells the outside service which Google user to return, then drives the redirects with
 * BrowserHandler and checks the database through server.InTenantAsync.
 */
extern alias outside;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using ValmeRex.Data.DbContext;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using outside::ValmeRex.OutsideServices.Google;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// Google sign-in through the stand-in. The shared server's Google endpoints are not pointed at the
/// test's stand-in, so these tests start a second server over the same database, configured as the
/// fixture configures its own (environment variables read before Program builds), with Google's
/// authorization, token and userinfo endpoints on <c>server.Outside</c>.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class J02_GoogleSignInTests(ServerFixture server) : IAsyncLifetime
{
    /// <summary>
    /// Both values go into the outside service's options and into the second server's
    /// configuration, so both ends of the exchange use the same client.
    /// </summary>
    private const string ClientId = "j02-google-client.apps.googleusercontent.com";
    private const string ClientSecret = "j02-google-secret";

    /// <summary>
    /// Null until InitializeAsync starts the server, which is why DisposeAsync checks it before
    /// disposing.
    /// </summary>
    private WebApplicationFactory<Program>? _factory;
    /// <summary>
    /// Holds the scheme, host and port with no trailing slash, so paths such as "/modules" and
    /// "/auth/google/callback" can be appended directly.
    /// </summary>
    private string _baseUrl = string.Empty;
    /// <summary>
    /// The outside service's Google options as they were before this class changed them.
    /// DisposeAsync writes them back, because other test classes share server.Outside.
    /// </summary>
    private (string Id, string Secret, string Redirect) _saved;

    public Task InitializeAsync()
    {
        // The base URL is fixed before the host starts because it goes into both the Urls setting
        // and the callback registered with the outside service.
        _baseUrl = $"http://127.0.0.1:{FreePort()}";
        var options = server.Outside.Services.Options;
        // Saved first; the next line then overwrites the same three options in one tuple
        // assignment.
        _saved = (options.GoogleClientId, options.GoogleClientSecret, options.GoogleRedirectUri);
        (options.GoogleClientId, options.GoogleClientSecret, options.GoogleRedirectUri) = (ClientId, ClientSecret, _baseUrl + "/auth/google/callback");

        // The keys use configuration's colon form. They are written below as environment variables
        // with "__" for ":", which the environment configuration provider maps back to ":".
        var settings = new Dictionary<string, string?>
        {
            ["Urls"] = _baseUrl,
            ["Invitations:PublicBaseUrl"] = _baseUrl,
            ["Authentication:Google:ClientId"] = ClientId,
            ["Authentication:Google:ClientSecret"] = ClientSecret,
            ["Authentication:Google:AuthorizationEndpoint"] = server.Outside.BaseUrl + "/o/oauth2/v2/auth",
            ["Authentication:Google:TokenEndpoint"] = server.Outside.BaseUrl + "/token",
            ["Authentication:Google:UserInformationEndpoint"] = server.Outside.BaseUrl + "/oauth2/v3/userinfo"
        };
        // The fixture's other settings (database, SMTP, stand-in addresses) are still in the environment.
        foreach (var (key, value) in settings)
            Environment.SetEnvironmentVariable(key.Replace(":", "__"), value);
        // The finally block runs even if the host fails to start, so servers the fixture starts
        // later do not inherit this class's URLs or Google endpoints.
        try
        {
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseEnvironment("Development"));
            // Kestrel listens on a real socket at the Urls address, so the callback URL handed to
            // the outside service can be reached over plain HTTP.
            _factory.UseKestrel();
            // Starting builds the host, and this is where the environment variables set above are
            // read; after it returns they can be reset.
            _factory.StartServer();
        }
        finally
        {
            // Urls and Invitations__PublicBaseUrl are set back to the shared server's address
            // rather than cleared. The Authentication keys are removed entirely.
            Environment.SetEnvironmentVariable("Urls", server.BaseUrl);
            Environment.SetEnvironmentVariable("Invitations__PublicBaseUrl", server.BaseUrl);
            foreach (var key in settings.Keys.Where(k => k.StartsWith("Authentication:")))
                Environment.SetEnvironmentVariable(key.Replace(":", "__"), null);
        }
        // Nothing here is awaited, because the server is started synchronously.
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // The saved options are restored before the server is disposed, and this happens even when
        // InitializeAsync failed after saving them.
        var options = server.Outside.Services.Options;
        (options.GoogleClientId, options.GoogleClientSecret, options.GoogleRedirectUri) = _saved;
        if (_factory is not null)
            await _factory.DisposeAsync();
    }

    [Fact]
    public async Task A_verified_Google_account_signs_in_on_the_web_with_a_new_account_and_on_the_desktop_with_a_PKCE_app_code()
    {
        var email = J02Accounts.NewEmail("j02g");
        var browser = Browser();

        // Web: /auth/google → the stand-in's authorization page → /auth/google/callback → /auth/google/complete.
        await SelectGoogleUserAsync(email, "Hana Google", verified: true);
        // The handler follows the whole redirect chain between the two origins. RequestMessage is
        // therefore the last hop's request, which is the returnUrl page.
        var web = await browser.Client.GetAsync("/auth/google?returnUrl=%2Fmodules");
        Assert.Equal(HttpStatusCode.OK, web.StatusCode);
        Assert.Equal(_baseUrl + "/modules", web.RequestMessage!.RequestUri!.ToString());
        // Cookies are looked up under the https form of the base URL, the same key BrowserHandler
        // stores them under.
        Assert.Contains(browser.Cookies(_baseUrl), c => c.Name == ".AspNetCore.Cookies");

        // IgnoreQueryFilters lets the query find the new account regardless of the context's
        // filters. The tuple collects the display name, whether any verification row has
        // VerifiedAt set, and the number of Google external logins.
        var (userId, name, verified, linked) = await server.InTenantAsync(null, async sp =>
        {
            var db = sp.GetRequiredService<ClinicDbContext>();
            var user = await db.AppUsers.IgnoreQueryFilters().SingleAsync(u => u.Email == email);
            return (user.Id, user.DisplayName,
                await db.AccountEmailVerifications.AnyAsync(v => v.UserId == user.Id && v.VerifiedAt != null),
                await db.ExternalLogins.CountAsync(l => l.UserId == user.Id && l.Provider == "Google"));
        });
        Assert.Equal("Hana Google", name);
        Assert.True(verified);
        // Exactly one Google link, so this sign-in added one link and not more.
        Assert.Equal(1, linked);

        // Desktop: the app's loopback redirect gets a one-time code that only its PKCE verifier redeems.
        var verifier = ExternalSignInPkce.CreateVerifier();
        // No one listens on this port. That does not matter, because BrowserHandler only follows
        // redirects to its own two origins, so the redirect to the loopback address comes back to
        // the test as a response.
        var redirect = $"http://127.0.0.1:{FreePort()}{ExternalSignInRedirects.LoopbackPath}";
        await SelectGoogleUserAsync(email, "Hana Google", verified: true);
        var app = await browser.Client.GetAsync("/auth/google/app?" + QueryString(("redirect_uri", redirect),
            ("code_challenge", ExternalSignInPkce.ChallengeFor(verifier)), ("state", "j02-state")));
        // The final response is the redirect to the app's loopback address. Its Location carries
        // the one-time code and echoes the state.
        Assert.Equal(HttpStatusCode.Redirect, app.StatusCode);
        var back = app.Headers.Location!;
        Assert.StartsWith(redirect + "?", back.ToString());
        var query = System.Web.HttpUtility.ParseQueryString(back.Query);
        Assert.Equal("j02-state", query["state"]);

        using var api = new HttpClient { BaseAddress = new Uri(_baseUrl + "/") };
        // A verifier freshly created here does not match the challenge sent with the request, so
        // redeeming the code fails.
        var wrong = await api.PostAsJsonAsync("api/client-session/external-login",
            new ExternalLoginRequest { Code = query["code"]!, CodeVerifier = ExternalSignInPkce.CreateVerifier(), DeviceId = "j02" });
        Assert.False((await wrong.Content.ReadFromJsonAsync<LoginResponse>())!.Success);

        // The wrong verifier spent that code; a fresh one redeems with the right verifier, once.
        await SelectGoogleUserAsync(email, "Hana Google", verified: true);
        // The same verifier and challenge as before, with a new state; only the Location header is
        // needed.
        var again = (await browser.Client.GetAsync("/auth/google/app?" + QueryString(("redirect_uri", redirect),
            ("code_challenge", ExternalSignInPkce.ChallengeFor(verifier)), ("state", "j02-again")))).Headers.Location!;
        var code = System.Web.HttpUtility.ParseQueryString(again.Query)["code"]!;
        var login = await ServerFixture.PostAsync<LoginResponse>(api, "api/client-session/external-login",
            new ExternalLoginRequest { Code = code, CodeVerifier = verifier, DeviceId = "j02" });
        Assert.True(login.Success, login.Message);
        Assert.Equal(userId, login.User!.Id);
        Assert.True(login.User.EmailVerified);
        // Redeeming the same code a second time fails even with the right verifier.
        Assert.False((await ServerFixture.PostAsync<LoginResponse>(api, "api/client-session/external-login",
            new ExternalLoginRequest { Code = code, CodeVerifier = verifier, DeviceId = "j02" })).Success);
    }

    [Fact]
    public async Task An_unverified_Google_email_creates_no_account_and_an_app_redirect_off_loopback_is_refused()
    {
        var email = J02Accounts.NewEmail("j02u");
        var browser = Browser();

        await SelectGoogleUserAsync(email, "No Proof", verified: false);
        var web = await browser.Client.GetAsync("/auth/google?returnUrl=%2Fmodules");
        // GetLeftPart(UriPartial.Path) drops the query, so only the landing path is compared; the
        // next assertion checks the query for googleError.
        Assert.Equal(_baseUrl + "/login", web.RequestMessage!.RequestUri!.GetLeftPart(UriPartial.Path));
        Assert.Contains("googleError=", web.RequestMessage.RequestUri.Query);
        Assert.DoesNotContain(browser.Cookies(_baseUrl), c => c.Name == ".AspNetCore.Cookies");
        // The account lookup ignores query filters, so it finds no user with this email in any
        // clinic.
        Assert.False(await server.InTenantAsync(null, sp =>
            sp.GetRequiredService<ClinicDbContext>().AppUsers.IgnoreQueryFilters().AnyAsync(u => u.Email == email)));

        var challenge = ExternalSignInPkce.ChallengeFor(ExternalSignInPkce.CreateVerifier());
        // The three URIs are refused for different reasons: a host that is not loopback, loopback
        // with no port, and loopback with the right port form but a path other than LoopbackPath.
        // Each must get 400.
        foreach (var redirect in new[] { "http://evil.test:5000/google-signin/", "http://127.0.0.1/google-signin/", "http://127.0.0.1:5000/other/" })
        {
            var refused = await browser.Client.GetAsync("/auth/google/app?" + QueryString(("redirect_uri", redirect),
                ("code_challenge", challenge), ("state", "s")));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }
    }

    /// <summary>
    /// Tells the outside service which user its next authorization returns. The tests call it
    /// before every flow, including the second desktop code.
    /// </summary>
    private async Task SelectGoogleUserAsync(string email, string name, bool verified)
    {
        using var client = new HttpClient();
        var response = await client.PostAsJsonAsync(server.Outside.BaseUrl + "/_test/google/next-user",
            new GoogleOAuthStandIn.GoogleUser(email, name, verified));
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Only the values are escaped with Uri.EscapeDataString; keys go in as written. For example,
    /// ("state","a b") becomes "state=a%20b".
    /// </summary>
    private static string QueryString(params (string Key, string Value)[] pairs) =>
        string.Join("&", pairs.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));

    /// <summary>A browser on the test server and the stand-in (the app's loopback address is left to the app).</summary>
    private BrowserHandler Browser() => new(_baseUrl, server.Outside.BaseUrl);

    private static int FreePort()
    {
        // Port 0 lets the operating system choose a free port. Disposing the listener releases the
        // port so the caller can bind it.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Follows redirects between the given origins and keeps cookies, treating loopback addresses as
    /// secure as browsers do (the sign-in's correlation cookie is Secure).
    /// </summary>
    private sealed class BrowserHandler : DelegatingHandler
    {
        /// <summary>
        /// Cookies are stored under the https form of each URI, so cookies marked Secure are kept
        /// and sent back over plain http loopback.
        /// </summary>
        private readonly CookieContainer _cookies = new();
        private readonly string[] _origins;

        /// <summary>
        /// The inner handler neither follows redirects nor manages cookies, so SendAsync can do
        /// both itself on every hop.
        /// </summary>
        public BrowserHandler(params string[] origins) : base(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            _origins = origins;
            // The client is built on this handler, and its base address is the first origin given,
            // which here is the test server.
            Client = new HttpClient(this) { BaseAddress = new Uri(origins[0] + "/") };
        }

        public HttpClient Client { get; }

        public IEnumerable<Cookie> Cookies(string origin) => _cookies.GetCookies(Jar(new Uri(origin)));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Each hop attaches stored cookies, sends the request, and stores any Set-Cookie
            // headers. It then continues only for a 3xx with a Location whose authority is one of
            // the origins. For example, /auth/google goes to the outside authorization page, then
            // to /auth/google/callback, then on to the page named in returnUrl. The loop stops at
            // hop 10, returning that response.
            for (var hop = 0; ; hop++)
            {
                var jar = Jar(request.RequestUri!);
                // The Cookie header is added only when the jar has something for this URI, so an
                // empty header is never sent.
                if (_cookies.GetCookieHeader(jar) is { Length: > 0 } header)
                    request.Headers.Add("Cookie", header);
                var response = await base.SendAsync(request, cancellationToken);
                if (response.Headers.TryGetValues("Set-Cookie", out var set))
                    foreach (var cookie in set)
                        _cookies.SetCookies(jar, cookie);
                // Location is resolved against the current request, so both relative and absolute
                // redirects work.
                var next = response.Headers.Location is { } location ? new Uri(request.RequestUri!, location) : null;
                // GetLeftPart(UriPartial.Authority) yields scheme, host and port without a
                // trailing slash, and is compared against the origins exactly as they were passed
                // in.
                if (next is null || hop == 10 || (int)response.StatusCode is < 300 or > 399 ||
                    !_origins.Contains(next.GetLeftPart(UriPartial.Authority)))
                    return response;
                response.Dispose();
                // Every followed hop is sent as a new GET; its cookies are added at the top of the
                // loop.
                request = new HttpRequestMessage(HttpMethod.Get, next);
            }
        }

        /// <summary>
        /// The scheme is switched to https while the original port is kept, so each origin's jar
        /// key stays distinct.
        /// </summary>
        private static Uri Jar(Uri uri) => new UriBuilder(uri) { Scheme = "https", Port = uri.Port }.Uri;
    }
}
