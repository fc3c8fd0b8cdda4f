/*
 * Drives the account flows end to end against the shared test server. These are registration and
 * email verification through the client-session API, sign-in both over the API and through the web
 * session bridge and its cookie endpoint, password reset and change, language choice, input checks
 * and lockout. Mails land in the fixture's SMTP sink, and J02Accounts polls it until a mail
 * arrives and reads the link tokens out of the bodies. Pages are rendered with bUnit on the
 * server's own services after their authentication state is set. Each test makes fresh addresses,
 * so tests sharing the server collection don't see each other's accounts or mail.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Bunit;
using ValmeRex.Server;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Pages.Auth;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J02_AccountTests(ServerFixture server)
{
    private const string Password = "Secret#123";

    [Fact]
    public async Task A_new_user_registers_verifies_the_emailed_link_and_signs_in_on_the_api_and_the_web()
    {
        var email = J02Accounts.NewEmail("j02");
        using var anonymous = server.CreateClient();

        // Register: the new account gets only a setup token and is not verified yet.
        var registered = await ServerFixture.PostAsync<LoginResponse>(anonymous, "api/client-session/register",
            new RegisterRequest { DisplayName = "Mona Adel", Email = email, Password = Password, DeviceId = "j02" });
        Assert.True(registered.Success, registered.Message);
        Assert.True(registered.RequiresOnboarding);
        // A registration that still needs onboarding gets no refresh token, only the short setup
        // token used below as the bearer for the onboarding client.
        Assert.Null(registered.RefreshToken);
        Assert.False(registered.User!.EmailVerified);

        // The verification mail reaches the SMTP sink; its link verifies the account.
        using var onboarding = server.CreateClient(registered.Token);
        var sent = await ServerFixture.PostAsync<AccountEmailResponse>(onboarding, "api/client-session/onboarding/email-verification",
            new EmailVerificationRequest { Culture = "en" });
        Assert.True(sent.Success, sent.Message);
        var token = await server.LinkTokenAsync(email, "/verify-email/");
        Assert.True(await J02Accounts.VerifyAsync(server, token));
        var account = await onboarding.GetFromJsonAsync<UserDto>("api/client-session/onboarding/account");
        Assert.True(account!.EmailVerified);
        // The same token is refused a second time, so a verification link works once only.
        Assert.False(await J02Accounts.VerifyAsync(server, token));
        var resent = await ServerFixture.PostAsync<AccountEmailResponse>(onboarding, "api/client-session/onboarding/email-verification",
            new EmailVerificationRequest { Culture = "en" });
        Assert.Equal("Your email is already verified", resent.Message);

        // Sign in with the right password; the wrong one is refused.
        var login = await J02Accounts.LoginAsync(anonymous, email, Password);
        Assert.True(login.Success, login.Message);
        Assert.Equal(account.Id, login.User!.Id);
        var wrong = await anonymous.PostAsJsonAsync("api/client-session/login",
            new LoginRequest { Username = email, Password = "Wrong#123", DeviceId = "j02" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        // The refusal gives the generic message, the same one used when the address doesn't exist.
        Assert.Equal("Invalid email or password", (await wrong.Content.ReadFromJsonAsync<LoginResponse>())!.Message);

        // The web sign-in: the page's bridge signs in, /auth/complete writes the cookie, and an
        // authorized page answers with it (and sends an anonymous visitor to /login).
        var next = await server.InTenantAsync(null, async sp =>
        {
            var bridge = sp.GetRequiredService<IHostSessionBridge>();
            var web = await bridge.LoginAsync(new LoginRequest { Username = email, Password = Password });
            Assert.True(web.Success, web.Message);
            // The bridge doesn't set a cookie itself; it hands back a URL under the completion
            // endpoint, carrying /modules as where to go afterwards.
            return bridge.GetPendingNavigationUrl("/modules");
        });
        Assert.StartsWith(WebSessionEndpoints.CompletePath, next);

        using var browser = J02Accounts.Browser(server);
        // The cookie container keeps the sign-in cookie set by this response, so the next request
        // to /modules is authorized.
        var complete = await browser.GetAsync(next);
        Assert.Equal(HttpStatusCode.Redirect, complete.StatusCode);
        Assert.Equal("/modules", complete.Headers.Location!.OriginalString);
        var page = await browser.GetAsync("/modules");
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);

        // Signing out (the bridge's pending path) removes the cookie.
        var signOut = await server.InTenantAsync(null, async sp =>
        {
            var bridge = sp.GetRequiredService<IHostSessionBridge>();
            await bridge.SignOutAsync();
            return bridge.GetPendingNavigationUrl("/");
        });
        // Following the sign-out URL redirects and clears the cookie, after which /modules
        // redirects again because the visitor is anonymous.
        Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync(signOut)).StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/modules")).StatusCode);

        using var stranger = J02Accounts.Browser(server);
        var refused = await stranger.GetAsync("/modules");
        Assert.Equal(HttpStatusCode.Redirect, refused.StatusCode);
        Assert.Contains("/login", refused.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task The_register_page_mails_the_verification_link_and_goes_on_to_the_invitation_it_came_with()
    {
        var email = J02Accounts.NewEmail("j02page");
        var invite = TenantInvitationLinks.CreateToken();
        var next = await server.InTenantAsync(null, async sp =>
        {
            await using var ui = J02Accounts.Pages(sp, "/register?invite=" + invite);
            var page = ui.Render<Register>();
            // Fills the form's inputs by position (name, then email, then password), so this
            // relies on the order in which the Register page lays them out.
            foreach (var (index, value) in new[] { (0, "Page User"), (1, email), (2, Password) })
                await page.InvokeAsync(() => page.FindAll("form input")[index].ChangeAsync(new ChangeEventArgs { Value = value }));
            await page.InvokeAsync(() => page.Find("form").SubmitAsync());
            var navigation = ui.Services.GetRequiredService<NavigationManager>();
            // Submitting signs the new account in through the completion endpoint, so the wait
            // lasts until the renderer's address points there.
            page.WaitForAssertion(() => Assert.Contains(WebSessionEndpoints.CompletePath, navigation.Uri), TimeSpan.FromSeconds(15));
            return navigation.Uri;
        });
        // A fresh address has had no mail before, so one mail is the verification mail sent by the
        // page.
        await J02Accounts.WaitForMailAsync(server, email, 1);
        Assert.True(await J02Accounts.VerifyAsync(server, await J02Accounts.LinkTokenAsync(server, email, "/verify-email/")));
        // The invitation token survives the round trip as an escaped returnUrl to tenant
        // selection, so after sign-in the visitor goes on to the invitation.
        Assert.EndsWith("returnUrl=" + Uri.EscapeDataString("/tenant-selection?invite=" + invite), next);
    }

    [Fact]
    public async Task The_sign_in_page_sends_a_signed_in_visitor_on_to_the_invitation_it_came_with()
    {
        var account = await J02Accounts.RegisterVerifiedAsync(server, "Signed In", J02Accounts.NewEmail("j02in"), Password);
        var invite = TenantInvitationLinks.CreateToken();
        await server.InTenantAsync(null, async sp =>
        {
            await using var ui = J02Accounts.Pages(sp, "/login?invite=" + invite,
                new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, account.User!.Id.ToString())], "Cookies"));
            var page = ui.Render<Login>();
            var navigation = ui.Services.GetRequiredService<NavigationManager>();
            page.WaitForAssertion(() => Assert.Equal("/tenant-selection?invite=" + invite, new Uri(navigation.Uri).PathAndQuery), TimeSpan.FromSeconds(15));
        });
    }

    [Fact]
    public async Task Forgot_password_mails_a_single_use_link_that_sets_the_new_password_and_ends_the_old_sessions()
    {
        var clinic = await server.CreateClinicAsync("J02 Reset");
        using var anonymous = server.CreateClient();

        // The clinic's address may already have mail, so the count taken before the request sets
        // how many mails to wait for.
        var before = J02Accounts.MailCount(server, clinic.Email);
        var requested = await ServerFixture.PostAsync<AccountEmailResponse>(anonymous, "api/client-session/password-reset",
            new PasswordResetRequest { Email = clinic.Email, Culture = "en" });
        Assert.True(requested.Success, requested.Message);
        await J02Accounts.WaitForMailAsync(server, clinic.Email, before + 1);
        var token = await J02Accounts.LinkTokenAsync(server, clinic.Email, "/reset-password/");

        await server.InTenantAsync(null, async sp =>
        {
            var emails = sp.GetRequiredService<IAccountEmailService>();
            // A password that fails the rules is refused without using up the token, which is why
            // the same token still works on the next line.
            Assert.False((await emails.ResetPasswordAsync(token, "short")).Valid);
            Assert.True((await emails.ResetPasswordAsync(token, "Newer#456")).Valid);
        });
        // A new scope shows the token was used up in the database, not just in the first scope's
        // state.
        await server.InTenantAsync(null, async sp =>
            Assert.False((await sp.GetRequiredService<IAccountEmailService>().ResetPasswordAsync(token, "Other#789")).Valid));

        Assert.False((await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password)).Success);
        Assert.True((await J02Accounts.LoginAsync(anonymous, clinic.Email, "Newer#456", clinic.TenantId)).Success);
        // The refresh token issued before the reset is refused, which shows that resetting the
        // password ended the old sessions.
        var refresh = await anonymous.PostAsJsonAsync("api/client-session/refresh",
            new RefreshSessionRequest { RefreshToken = clinic.RefreshToken, DeviceId = "test-device" });
        Assert.Equal(HttpStatusCode.Unauthorized, refresh.StatusCode);

        // An unknown address gets the same answer and no mail.
        var unknown = J02Accounts.NewEmail("nobody");
        Assert.True((await ServerFixture.PostAsync<AccountEmailResponse>(anonymous, "api/client-session/password-reset",
            new PasswordResetRequest { Email = unknown })).Success);
        // The request for an unknown address reports success like a real one, but nothing is
        // mailed there.
        Assert.DoesNotContain(server.Smtp.ReceivedEmail, m => m.ToAddresses.Any(a => a.Address == unknown));
    }

    [Fact]
    public async Task The_user_menu_changes_the_password_and_keeps_the_chosen_language_in_the_web_cookie()
    {
        var clinic = await server.CreateClinicAsync("J02 Menu");
        var chosen = await server.InTenantAsync(clinic.TenantId, async sp =>
        {
            var l = sp.GetRequiredService<IStringLocalizer<AppStrings>>();
            await using var ui = await JobSteps.SignedInUiAsync(sp, clinic);
            var shell = JobSteps.RenderShell(ui);

            JobSteps.ChooseFromUserMenu(shell, l["Account"], l["ChangePassword"]);
            // The change-password dialog must show both password fields (current, then new) before
            // they are filled by index.
            shell.WaitForAssertion(() => Assert.Equal(2, shell.FindAll(".mud-dialog input[type=password]").Count));
            shell.FindAll(".mud-dialog input[type=password]")[0].Input(clinic.Password);
            shell.FindAll(".mud-dialog input[type=password]")[1].Input("Menu#4567");
            shell.FindAll(".mud-dialog button").Single(b => b.TextContent.Trim() == l["ChangePassword"].Value).Click();
            // The dialog closes only once the change has gone through, so its disappearance is the
            // sign of success.
            shell.WaitForAssertion(() => Assert.Empty(shell.FindAll(".mud-dialog")), TimeSpan.FromSeconds(15));

            JobSteps.ChooseFromUserMenu(shell, l["Account"], l["Arabic"]);
            var navigation = ui.Services.GetRequiredService<NavigationManager>();
            // Choosing a language navigates to the culture endpoint with query parameters, and
            // that path and query are replayed below on a plain HTTP client.
            shell.WaitForAssertion(() => Assert.Contains("/culture?", navigation.Uri), TimeSpan.FromSeconds(15));
            return new Uri(navigation.Uri).PathAndQuery;
        });
        using var anonymous = server.CreateClient();
        Assert.False((await J02Accounts.LoginAsync(anonymous, clinic.Email, clinic.Password)).Success);
        Assert.True((await J02Accounts.LoginAsync(anonymous, clinic.Email, "Menu#4567", clinic.TenantId)).Success);

        // The web keeps the language in its culture cookie, apart from the sign-in cookie, and goes back.
        using var browser = J02Accounts.Browser(server);
        // Trimming the leading slash keeps the path relative to the client's BaseAddress.
        var kept = await browser.GetAsync(chosen.TrimStart('/'));
        Assert.Equal(HttpStatusCode.Redirect, kept.StatusCode);
        Assert.Equal("/", kept.Headers.Location!.OriginalString);
        // Only one Set-Cookie header comes back, the culture cookie holding both the culture and
        // the UI culture, so the sign-in cookie is left alone.
        Assert.StartsWith(".AspNetCore.Culture=c%3Dar%7Cuic%3Dar;", kept.Headers.GetValues("Set-Cookie").Single());
    }

    [Fact]
    public async Task Registration_refuses_bad_input_and_a_taken_email_and_five_wrong_passwords_lock_the_account()
    {
        using var anonymous = server.CreateClient();
        async Task<LoginResponse> Register(string name, string email, string password) =>
            await ServerFixture.PostAsync<LoginResponse>(anonymous, "api/client-session/register",
                new RegisterRequest { DisplayName = name, Email = email, Password = password, DeviceId = "j02" });

        // Each bad field gets its own message, checked here one field at a time while the other
        // fields stay valid.
        Assert.Equal("Enter a valid email address", (await Register("A", "not-an-email", Password)).Message);
        Assert.Equal("Enter your name", (await Register(" ", J02Accounts.NewEmail("j02"), Password)).Message);
        Assert.Equal("The password must have at least 6 characters", (await Register("A", J02Accounts.NewEmail("j02"), "12345")).Message);

        var email = J02Accounts.NewEmail("j02lock");
        Assert.True((await Register("Lock Test", email, Password)).Success);
        // Upper-casing the address still counts as taken, so the taken-email check ignores case.
        var again = await Register("Other", email.ToUpperInvariant(), Password);
        Assert.False(again.Success);
        Assert.Equal("This email is already used by another account", again.Message);

        // Each of the five wrong passwords still gets the generic message; the lock only shows on
        // the next attempt.
        for (var attempt = 0; attempt < 5; attempt++)
            Assert.Equal("Invalid email or password", (await J02Accounts.LoginAsync(anonymous, email, "Wrong#123")).Message);
        // Even the right password is refused once the account is locked.
        var locked = await J02Accounts.LoginAsync(anonymous, email, Password);
        Assert.False(locked.Success);
        Assert.Equal("Account is locked. Please try again later.", locked.Message);
    }
}

/// <summary>Account steps that the J02/J03 tests share.</summary>
internal static class J02Accounts
{
    /// <summary>
    /// Cuts the text to 30 characters before the domain; prefix, dot and a 32-character GUID always
    /// make at least 33, so the cut never runs past the end. For example, "j02" keeps "j02." plus
    /// 26 hex digits.
    /// </summary>
    public static string NewEmail(string prefix) => $"{prefix}.{Guid.NewGuid():N}"[..30] + "@account.test";

    public static async Task<LoginResponse> LoginAsync(HttpClient client, string email, string password, Guid? tenantId = null)
    {
        var response = await client.PostAsJsonAsync("api/client-session/login",
            new LoginRequest { Username = email, Password = password, TenantId = tenantId, DeviceId = "test-device" });
        // The body is read as a LoginResponse whatever the status, so a refused sign-in still
        // returns its message to the caller.
        return (await response.Content.ReadFromJsonAsync<LoginResponse>())!;
    }

    public static int MailCount(ServerFixture server, string email) =>
        server.Smtp.ReceivedEmail.Count(m => m.ToAddresses.Any(a => string.Equals(a.Address, email, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Waits until that address has received <paramref name="count"/> mails.</summary>
    public static async Task WaitForMailAsync(ServerFixture server, string email, int count)
    {
        // Polls up to 50 times at 100 ms, about five seconds, and stops early once enough mail has
        // arrived.
        for (var attempt = 0; attempt < 50 && MailCount(server, email) < count; attempt++)
            await Task.Delay(100);
        Assert.True(MailCount(server, email) >= count, "No new mail reached " + email);
    }

    /// <summary>
    /// The token of the link with that path in any mail to the address (the sink does not keep
    /// its mails in arrival order, so the newest is not always the last).
    /// </summary>
    public static async Task<string> LinkTokenAsync(ServerFixture server, string email, string pathPrefix)
    {
        for (var attempt = 0; attempt < 50; attempt++)
        {
            // Joins all of a mail's parts so a link in either the text or the HTML part is found,
            // then takes the characters after the path prefix as the token.
            var match = server.Smtp.ReceivedEmail
                .Where(m => m.ToAddresses.Any(a => string.Equals(a.Address, email, StringComparison.OrdinalIgnoreCase)))
                .Select(m => Regex.Match(string.Join("\n", m.MessageParts.Select(p => p.BodyData)), Regex.Escape(pathPrefix) + @"([A-Za-z0-9_\-%]+)"))
                .FirstOrDefault(m => m.Success);
            if (match is not null)
                return Uri.UnescapeDataString(match.Groups[1].Value);
            await Task.Delay(100);
        }
        // After about five seconds with no matching link, the test fails with the address and the
        // path in the message.
        throw new Xunit.Sdk.XunitException($"No {pathPrefix} link reached {email}");
    }

    /// <summary>
    /// Runs outside any tenant in its own scope, so the result comes from the stored token and not
    /// from the caller's state.
    /// </summary>
    public static Task<bool> VerifyAsync(ServerFixture server, string token) =>
        server.InTenantAsync(null, async sp => (await sp.GetRequiredService<IAccountEmailService>().VerifyEmailAsync(token)).Valid);

    /// <summary>Registers an account through the API and verifies its email; returns its setup token.</summary>
    public static async Task<LoginResponse> RegisterVerifiedAsync(ServerFixture server, string name, string email, string password)
    {
        using var anonymous = server.CreateClient();
        var registered = await ServerFixture.PostAsync<LoginResponse>(anonymous, "api/client-session/register",
            new RegisterRequest { DisplayName = name, Email = email, Password = password, DeviceId = "test-device" });
        Assert.True(registered.Success, registered.Message);
        using var onboarding = server.CreateClient(registered.Token);
        Assert.True((await ServerFixture.PostAsync<AccountEmailResponse>(onboarding,
            "api/client-session/onboarding/email-verification", new EmailVerificationRequest { Culture = "en" })).Success);
        Assert.True(await VerifyAsync(server, await LinkTokenAsync(server, email, "/verify-email/")));
        return registered;
    }

    /// <summary>
    /// A renderer for the web UI's pages on the server's services, opened at <paramref name="uri"/>
    /// for the cookie session of <paramref name="identity"/> (none: signed out).
    /// </summary>
    public static BunitContext Pages(IServiceProvider sp, string uri, ClaimsIdentity? identity = null)
    {
        ((IHostEnvironmentAuthenticationStateProvider)sp.GetRequiredService<AuthenticationStateProvider>())
            .SetAuthenticationState(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity ?? new ClaimsIdentity()))));
        var ui = JobSteps.Ui(sp);
        // The account pages resolve the mail service through their own IServiceProvider, which has no fallback.
        ui.Services.AddSingleton(sp.GetRequiredService<IAccountEmailService>());
        // Moves the renderer's NavigationManager to the starting address before any page is
        // rendered, so a page reads its query, such as invite, on first render.
        ui.Services.GetRequiredService<NavigationManager>().NavigateTo(uri);
        return ui;
    }

    /// <summary>A cookie-keeping client that does not follow redirects, like a browser's first hop.</summary>
    public static HttpClient Browser(ServerFixture server) =>
        new(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        {
            // The trailing slash makes relative paths such as "modules" resolve under the base URL
            // instead of replacing its last segment.
            BaseAddress = new Uri(server.BaseUrl + "/")
        };
}
