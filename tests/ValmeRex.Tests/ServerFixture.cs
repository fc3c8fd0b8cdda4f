/*
 * Hosts the whole application once per test run as a real web server and gives tests their ways
 * into it. InitializeAsync creates an empty PostgreSQL database with a random name, starts an SMTP
 * sink and the outside services host on free loopback ports, passes their addresses to the server
 * through environment variables, and starts the application on Kestrel; DisposeAsync stops them
 * and drops the database. Tests reach the server over HTTP through CreateClient or in-process
 * through InTenantAsync, which opens a service scope with a clinic chosen. CreateClinicAsync
 * chains registration, email verification, clinic creation, setup and login, reading the
 * verification link from the SMTP sink.
 */
extern alias outside;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using ValmeRex.Data.Tenancy;
using outside::ValmeRex.OutsideServices;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using Npgsql;
using Xunit;

namespace ValmeRex.Tests;

/// <summary>
/// One server for the whole run, as `dotnet run` starts it: on Kestrel at a loopback port, over a
/// fresh PostgreSQL database, with the outside services' stand-in and an SMTP sink on this machine.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    /// <summary>
    /// The administrative connection targets the default postgres database, since the test database
    /// is created and dropped from outside itself.
    /// </summary>
    public const string AdminConnection = "Host=localhost;Database=postgres;Username=valmerex;Password=valmerex";
    public const string PlatformAdminPassword = "Platform#Admin1";

    /// <summary>
    /// The name is the prefix plus the first ten hex digits of a new Guid, so separate runs against
    /// one PostgreSQL server do not share a database.
    /// </summary>
    private readonly string _database = "valmerex_test_" + Guid.NewGuid().ToString("N")[..10];
    private WebApplicationFactory<Program>? _factory;

    public string BaseUrl { get; private set; } = string.Empty;
    public string ConnectionString => $"Host=localhost;Database={_database};Username=valmerex;Password=valmerex";
    public OutsideServicesHost Outside { get; private set; } = null!;
    public SimpleSmtpServer Smtp { get; private set; } = null!;
    /// <summary>
    /// Fails if read before InitializeAsync has built the factory.
    /// </summary>
    public IServiceProvider Services => _factory!.Services;

    /// <summary>The server's registrations, as Program built them.</summary>
    public IServiceCollection Registrations { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        await using (var admin = new NpgsqlConnection(AdminConnection))
        {
            await admin.OpenAsync();
            // The quoted name holds only lowercase letters, digits and underscores from the
            // generator above.
            await using var create = new NpgsqlCommand($"CREATE DATABASE \"{_database}\"", admin);
            await create.ExecuteNonQueryAsync();
        }

        // The server's port is picked before anything starts, so its URL can go to the outside
        // services host as the callback address and into the settings below.
        var serverPort = FreePort();
        BaseUrl = $"http://127.0.0.1:{serverPort}";
        // Each FreePort call lets the operating system pick an unused loopback port and releases
        // it at once, so it is free when the listener binds it shortly after.
        Smtp = SimpleSmtpServer.Start(FreePort());
        Outside = await OutsideServicesHost.StartAsync(FreePort(), new OutsideServicesOptions
        {
            CallbackBaseUrl = BaseUrl,
            StripeSecretKey = "sk_test_local_standin",
            StripeWebhookSecret = "whsec_local_standin",
            PaymobSecretKey = "paymob_local_secret",
            PaymobPublicKey = "paymob_local_public",
            PaymobHmacSecret = "paymob_local_hmac",
            WhatsAppAppId = "local-app",
            WhatsAppAppSecret = "local-app-secret"
        });

        // Keys use configuration's colon path form; the loop below turns each colon into a double
        // underscore, so Email:Port becomes Email__Port, the separator .NET configuration reads
        // from environment variables.
        var settings = new Dictionary<string, string?>
        {
            ["Urls"] = BaseUrl,
            ["ConnectionStrings:DefaultConnection"] = ConnectionString,
            ["PlatformAdmin:SeedPassword"] = PlatformAdminPassword,
            ["Invitations:PublicBaseUrl"] = BaseUrl,
            ["Email:Host"] = "127.0.0.1",
            ["Email:Port"] = Smtp.Configuration.Port.ToString(),
            ["Stripe:ApiBase"] = Outside.BaseUrl,
            ["Paymob:ApiBaseUrl"] = Outside.BaseUrl,
            ["WhatsApp:GraphApiBaseUrl"] = Outside.BaseUrl,
            ["MedicationCatalog:CsvUrl"] = Outside.BaseUrl + "/catalog/egyptian-drugs.csv"
        };
        // Environment variables reach the server's configuration before Program reads it.
        foreach (var (key, value) in settings)
            Environment.SetEnvironmentVariable(key.Replace(":", "__"), value);
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            builder.UseEnvironment("Development");
            // Keeps the application's IServiceCollection in Registrations, so tests can inspect
            // what Program registered.
            builder.ConfigureServices(services => Registrations = services);
        });
        // UseKestrel, called before StartServer, makes the factory listen on a real socket at the
        // Urls setting instead of an in-memory server, so plain HttpClient instances from
        // CreateClient can reach it.
        _factory.UseKestrel();
        _factory.StartServer();
    }

    /// <summary>
    /// Shutdown runs in dependency order: the application stops first so it stops using the
    /// database and outside services, then the host and SMTP sink stop, pooled connections are
    /// cleared, and WITH (FORCE) ends any session still connected so the drop can complete.
    /// </summary>
    public async Task DisposeAsync()
    {
        if (_factory is not null)
            await _factory.DisposeAsync();
        await Outside.DisposeAsync();
        Smtp.Stop();
        NpgsqlConnection.ClearAllPools();
        await using var admin = new NpgsqlConnection(AdminConnection);
        await admin.OpenAsync();
        await using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)", admin);
        await drop.ExecuteNonQueryAsync();
    }

    public HttpClient CreateClient(string? bearer = null)
    {
        // The trailing slash makes relative paths such as api/client-session/login append to the
        // base address rather than replace its last segment.
        var client = new HttpClient { BaseAddress = new Uri(BaseUrl + "/") };
        if (bearer is not null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return client;
    }

    /// <summary>Runs code in a request-like scope of the server with the clinic set, as the web UI does.</summary>
    public async Task<T> InTenantAsync<T>(Guid? tenantId, Func<IServiceProvider, Task<T>> action)
    {
        // Each call gets its own async scope, so scoped services, including the TenantAccessor
        // whose tenant is set here, are not shared between calls and are disposed when the action
        // ends; a null tenant id runs the action with no clinic chosen, as email verification does
        // below.
        await using var scope = Services.CreateAsyncScope();
        scope.ServiceProvider.GetRequiredService<TenantAccessor>().SetTenant(tenantId, null);
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Adapts an action without a result by returning true through the generic overload.
    /// </summary>
    public Task InTenantAsync(Guid? tenantId, Func<IServiceProvider, Task> action) =>
        InTenantAsync<bool>(tenantId, async sp => { await action(sp); return true; });

    /// <summary>
    /// Registers an account through the client-session API, verifies its email from the mail it
    /// receives, creates a clinic (which starts its trial), completes the clinic's first setup and
    /// signs in to it. Returns the full session.
    /// </summary>
    public async Task<ClinicSession> CreateClinicAsync(string name)
    {
        // The address is the lowercased name with spaces turned to dots, a dot and 32 hex digits,
        // cut to 40 characters: "Reports All Types" gives "reports.all.types." plus 22 hex digits,
        // then "@clinic.test".
        var email = $"{name.ToLowerInvariant().Replace(' ', '.')}.{Guid.NewGuid():N}"[..40] + "@clinic.test";
        const string password = "Secret#123";
        using var anonymous = CreateClient();
        var registered = await PostAsync<LoginResponse>(anonymous, "api/client-session/register",
            new RegisterRequest { DisplayName = name, Email = email, Password = password, DeviceId = "test-device" });
        Assert.True(registered.Success, registered.Message);

        using var onboarding = CreateClient(registered.Token);
        var sent = await PostAsync<AccountEmailResponse>(onboarding, "api/client-session/onboarding/email-verification",
            new EmailVerificationRequest { Culture = "en" });
        Assert.True(sent.Success, sent.Message);
        // The token is taken from the mailed link and verified directly through the service
        // instead of by following the link.
        var token = await LinkTokenAsync(email, "/verify-email/");
        await InTenantAsync<bool>(null, async sp => (await sp.GetRequiredService<IAccountEmailService>().VerifyEmailAsync(token)).Valid);

        // The tenant key is "c" followed by 12 hex digits, unique per call.
        var tenant = await PostAsync<TenantDto>(onboarding, "api/client-session/onboarding/tenants",
            new TenantCreateDto { Key = "c" + Guid.NewGuid().ToString("N")[..12], Name = name });
        var setup = await onboarding.PutAsJsonAsync($"api/client-session/onboarding/tenants/{tenant.Id}/setup",
            new ClinicProfileCreateUpdateDto { ClinicType = ValmeRex.Data.Models.ClinicType.GeneralPractice, CurrencyCode = "EGP" });
        Assert.Equal(HttpStatusCode.OK, setup.StatusCode);

        // Signing in again with the tenant id yields tokens for that clinic; the registration
        // token is not kept in the session.
        var login = await PostAsync<LoginResponse>(anonymous, "api/client-session/login",
            new LoginRequest { Username = email, Password = password, TenantId = tenant.Id, DeviceId = "test-device" });
        Assert.True(login.Success, login.Message);
        return new ClinicSession(login.User!.Id, tenant.Id, email, password, login.Token!, login.RefreshToken!);
    }

    /// <summary>The token at the end of the link in the newest mail to that address.</summary>
    public async Task<string> LinkTokenAsync(string email, string pathPrefix)
    {
        // Mail arrives asynchronously, so the sink is polled up to 50 times at 100 ms, about five
        // seconds, before giving up.
        for (var attempt = 0; attempt < 50; attempt++)
        {
            // LastOrDefault picks the newest mail whose recipients include the address, compared
            // ignoring case, so earlier mail to the same address is passed over.
            var mail = Smtp.ReceivedEmail.LastOrDefault(m => m.ToAddresses.Any(a => string.Equals(a.Address, email, StringComparison.OrdinalIgnoreCase)));
            if (mail is not null)
            {
                var body = string.Join("\n", mail.MessageParts.Select(p => p.BodyData));
                // The token is the run of letters, digits, underscores, hyphens and percent signs
                // right after the escaped prefix; its percent escapes are decoded before
                // returning.
                var match = Regex.Match(body, Regex.Escape(pathPrefix) + @"([A-Za-z0-9_\-%]+)");
                Assert.True(match.Success, "The mail holds no " + pathPrefix + " link.");
                return Uri.UnescapeDataString(match.Groups[1].Value);
            }
            await Task.Delay(100);
        }
        throw new Xunit.Sdk.XunitException("No mail reached " + email);
    }

    /// <summary>
    /// The body is read as T whatever the status code, so callers judge success from fields of the
    /// response body.
    /// </summary>
    public static async Task<T> PostAsync<T>(HttpClient client, string path, object body)
    {
        var response = await client.PostAsJsonAsync(path, body);
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    private static int FreePort()
    {
        // Port 0 asks the operating system for any free port; disposing the listener frees it for
        // the caller.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}

/// <summary>A signed-in clinic session: the clinic's first user (its administrator) and tokens.</summary>
public sealed record ClinicSession(Guid UserId, Guid TenantId, string Email, string Password, string AccessToken, string RefreshToken);

/// <summary>
/// Test classes marked with this collection name share one ServerFixture, which xUnit creates
/// before the first of them and disposes after the last; tests in the collection do not run in
/// parallel with each other.
/// </summary>
[CollectionDefinition(Name)]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>
{
    public const string Name = "server";
}
