/*
 * Drives the desktop ClientSessionManager against the running server through sign-in, refresh with
 * token rotation, detection of a replayed refresh token, registration and onboarding, web handoff,
 * logout, restart from a stored session and switching clinics. J23Client builds the manager from
 * the client's own classes over an in-memory secure store. The test keeps that store, so it can
 * read which refresh token the manager last persisted. Separate anonymous HttpClients post
 * straight to the refresh route to show whether a given refresh token still works on the server.
 */
using System.Net;
using System.Net.Http.Json;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Session;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace ValmeRex.Tests.Jobs;

[Collection(ServerCollection.Name)]
public sealed class J23_ClientSessionTests(ServerFixture server)
{
    [Fact]
    public async Task The_client_signs_in_refreshes_and_a_replayed_refresh_token_revokes_the_family()
    {
        var clinic = await server.CreateClinicAsync("J23 Session");
        // The store is returned alongside the manager so the test can read store.RefreshToken
        // after each step.
        var (manager, store) = J23Client.Create(server);
        // The discard variable exists only so the manager is disposed when the test ends.
        using var _ = manager;

        var login = await manager.LoginAsync(new LoginRequest { Username = clinic.Email, Password = clinic.Password, TenantId = clinic.TenantId });
        Assert.True(login.Success, login.Message);
        Assert.Equal(clinic.TenantId, manager.Current!.Tenant!.Id);
        Assert.False(manager.Current.RequiresOnboarding);
        Assert.NotNull(await manager.GetAccessTokenAsync());
        var firstRefresh = store.RefreshToken;
        // The refresh token in the login answer is the same one the manager persisted.
        Assert.Equal(login.RefreshToken, firstRefresh);

        // A refresh rotates both tokens, and the new access token opens the tenant routes.
        Assert.NotNull(await manager.GetAccessTokenAsync(forceRefresh: true));
        Assert.NotEqual(firstRefresh, store.RefreshToken);
        Assert.Contains(await manager.GetAccessibleTenantsAsync(), t => t.Id == clinic.TenantId);

        // The first refresh token comes back (stolen and replayed): refused, and the whole family
        // is revoked, so the client's own, newer refresh token no longer works either.
        using var anonymous = server.CreateClient();
        var replay = await anonymous.PostAsJsonAsync("api/client-session/refresh",
            new RefreshSessionRequest { RefreshToken = firstRefresh!, DeviceId = "attacker" });
        Assert.Equal(HttpStatusCode.Unauthorized, replay.StatusCode);
        Assert.Equal("The session was revoked because a refresh token was replayed.",
            (await replay.Content.ReadFromJsonAsync<LoginResponse>())!.Message);

        // The client's newer token belongs to the revoked family, so refreshing fails. The manager
        // then returns null, drops Current and clears the stored refresh token.
        Assert.Null(await manager.GetAccessTokenAsync(forceRefresh: true));
        Assert.Null(manager.Current);
        Assert.Null(store.RefreshToken);
    }

    [Fact]
    public async Task A_registered_client_onboards_a_clinic_and_enters_it_and_a_wrong_password_is_a_plain_failure()
    {
        var (manager, store) = J23Client.Create(server);
        using var _ = manager;
        var email = J02Accounts.NewEmail("j23");

        var registered = await manager.RegisterAsync(new RegisterRequest { DisplayName = "Client Owner", Email = email, Password = "Secret#123" });
        Assert.True(registered.Success, registered.Message);
        // A new account lands in onboarding, and GetAccessTokenAsync gives no access token until a
        // clinic is entered.
        Assert.True(manager.Current!.RequiresOnboarding);
        Assert.Null(await manager.GetAccessTokenAsync());

        // Onboarding through the setup token: verify the email, create the clinic, finish setup.
        Assert.True((await manager.SendEmailVerificationAsync("en")).Success);
        // The verification link is read from the mailed message and redeemed through the
        // server-side helpers.
        Assert.True(await J02Accounts.VerifyAsync(server, await J02Accounts.LinkTokenAsync(server, email, "/verify-email/")));
        Assert.True((await manager.GetAccountAsync()).EmailVerified);
        var tenant = await manager.CreateClinicAsync(new TenantCreateDto { Key = "j23" + Guid.NewGuid().ToString("N")[..10], Name = "J23 Clinic" });
        // The clinic is created and its setup saved before SelectTenantAsync enters it.
        await manager.SaveClinicSetupAsync(tenant.Id, new ClinicProfileCreateUpdateDto { ClinicType = ClinicType.GeneralPractice, CurrencyCode = "EGP" });

        var entered = await manager.SelectTenantAsync(tenant.Id);
        Assert.True(entered.Success, entered.Message);
        Assert.False(manager.Current!.RequiresOnboarding);
        Assert.Equal(tenant.Id, manager.Current.Tenant!.Id);
        // Building the expected context from the returned DeviceId means only the tenant id is
        // really compared.
        Assert.Equal(new ClientSyncContext(tenant.Id, (await manager.GetCurrentAsync())!.DeviceId), await manager.GetCurrentAsync());

        // A handoff ticket signs the browser in once.
        var handoff = await manager.CreateWebHandoffAsync("/modules");
        // The first browser redeems the ticket, is redirected to /modules, and can then load that
        // page.
        using (var browser = J02Accounts.Browser(server))
        {
            var redeemed = await browser.GetAsync(handoff.RedemptionUrl);
            Assert.Equal("/modules", redeemed.Headers.Location!.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/modules")).StatusCode);
        }
        // A second browser using the same ticket is sent to /login, so the ticket works only once.
        using (var browser = J02Accounts.Browser(server))
            Assert.Equal("/login", (await browser.GetAsync(handoff.RedemptionUrl)).Headers.Location!.OriginalString);

        // Logout revokes the session on the server; a wrong password is an ordinary failed answer.
        var refreshToken = store.RefreshToken!;
        // The refresh token is captured before logout so the anonymous post below can show the
        // server no longer honours it.
        await manager.LogoutAsync();
        Assert.Null(manager.Current);
        using var anonymous = server.CreateClient();
        var refresh = await anonymous.PostAsJsonAsync("api/client-session/refresh",
            new RefreshSessionRequest { RefreshToken = refreshToken, DeviceId = "j23" });
        Assert.Equal(HttpStatusCode.Unauthorized, refresh.StatusCode);
        // A wrong password comes back as an unsuccessful answer with a message, not as an
        // exception, and leaves Current null.
        var wrong = await manager.LoginAsync(new LoginRequest { Username = email, Password = "Wrong#123" });
        Assert.False(wrong.Success);
        Assert.Equal("Invalid email or password", wrong.Message);
        Assert.Null(manager.Current);
    }

    [Fact]
    public async Task A_restarted_client_restores_its_cached_session_and_continues_with_the_stored_refresh_token()
    {
        var clinic = await server.CreateClinicAsync("J23 Restart");
        var (first, store) = J23Client.Create(server);
        Assert.True((await first.LoginAsync(new LoginRequest { Username = clinic.Email, Password = clinic.Password, TenantId = clinic.TenantId })).Success);
        // Disposing the first manager leaves the store, and with it the saved session, intact for
        // the restart.
        first.Dispose();

        // A new process over the same protected store: the cached identity shows at once, offline.
        using var restarted = J23Client.Create(server, store);
        // The cached session is read from the store and carries the clinic's tenant id and the
        // owner's user id.
        var cached = await restarted.RestoreCachedAsync();
        Assert.Equal(clinic.TenantId, cached!.Tenant!.Id);
        Assert.Equal(clinic.UserId, cached.User.Id);
        var stored = store.RefreshToken;

        // The first server call refreshes with the stored token (rotating it).
        Assert.Contains(await restarted.GetAccessibleTenantsAsync(), t => t.Id == clinic.TenantId);
        // The first call after the restart refreshes with the stored token, which changes the
        // persisted value.
        Assert.NotEqual(stored, store.RefreshToken);
    }

    [Fact]
    public async Task Switching_clinics_rotates_into_a_new_family_and_ends_the_old_one()
    {
        var clinic = await server.CreateClinicAsync("J23 First");
        var (manager, store) = J23Client.Create(server);
        using var _ = manager;
        Assert.True((await manager.LoginAsync(new LoginRequest { Username = clinic.Email, Password = clinic.Password, TenantId = clinic.TenantId })).Success);

        // The same owner opens a second clinic from the full session.
        var second = await manager.CreateClinicAsync(new TenantCreateDto { Key = "j23" + Guid.NewGuid().ToString("N")[..10], Name = "J23 Second" });
        await manager.SaveClinicSetupAsync(second.Id, new ClinicProfileCreateUpdateDto { ClinicType = ClinicType.GeneralPractice, CurrencyCode = "EGP" });
        // The owner now has access to both clinics.
        Assert.Equal(2, (await manager.GetAccessibleTenantsAsync()).Count);

        // This is the first clinic's refresh token, kept so it can be tried again after the
        // switch.
        var firstFamily = store.RefreshToken!;
        var switched = await manager.SelectTenantAsync(second.Id);
        Assert.True(switched.Success, switched.Message);
        Assert.Equal(second.Id, manager.Current!.Tenant!.Id);
        Assert.NotEqual(firstFamily, store.RefreshToken);

        // The first clinic's refresh token was spent by the switch; its family is closed.
        using var anonymous = server.CreateClient();
        var old = await anonymous.PostAsJsonAsync("api/client-session/refresh", new RefreshSessionRequest { RefreshToken = firstFamily, DeviceId = "j23" });
        Assert.Equal(HttpStatusCode.Unauthorized, old.StatusCode);
        // A forced refresh succeeds on the new family and stays on the second clinic.
        Assert.NotNull(await manager.GetAccessTokenAsync(forceRefresh: true));
        Assert.Equal(second.Id, manager.Current!.Tenant!.Id);

        // A clinic the account is no member of is refused.
        var stranger = await server.CreateClinicAsync("J23 Stranger");
        // The stranger clinic belongs to another owner, so the switch is refused and the current
        // tenant stays the second clinic.
        var refused = await manager.SelectTenantAsync(stranger.TenantId);
        Assert.False(refused.Success);
        Assert.Equal("You do not have access to this tenant.", refused.Message);
        Assert.Equal(second.Id, manager.Current!.Tenant!.Id);
    }
}

/// <summary>The desktop's session manager built from 002's own classes over an in-memory secure store.</summary>
internal static class J23Client
{
    public static (ClientSessionManager Manager, MemorySecureClientStore Store) Create(ServerFixture server)
    {
        // A fresh store per call gives each test an empty session.
        var store = new MemorySecureClientStore();
        return (Create(server, store), store);
    }

    /// <summary>
    /// This overload takes an existing store, which is how the restart test reopens a saved
    /// session.
    /// </summary>
    public static ClientSessionManager Create(ServerFixture server, MemorySecureClientStore store)
    {
        // The profile names "localhost": only that host name passes the insecure-loopback rule.
        var baseUri = new Uri(server.BaseUrl.Replace("127.0.0.1", "localhost") + "/");
        // A single profile named "local" is also the default, so every call goes to the test
        // server.
        var profiles = new SecureServerProfileStore(store, [new ServerProfile("local", baseUri)], "local", allowInsecureLoopback: true);
        // Every client built here points at the same metadata database file in the temp folder.
        var options = Options.Create(new ClientSyncOptions
        {
            AllowInsecureLoopback = true,
            MetadataDatabasePath = Path.Combine(Path.GetTempPath(), "valmerex-client-metadata.db")
        });
        // A throwaway service provider exists only to get an IHttpClientFactory for the manager.
        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        // The manager runs on the real system clock and a null logger.
        return new ClientSessionManager(http, profiles, store, options, TimeProvider.System, NullLogger<ClientSessionManager>.Instance);
    }
}
