using System.Collections.Concurrent;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Repositories;
using ValmeRex.Data.Tenancy;
using ValmeRex.Reporting;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Persistence;
using ValmeRex.Sync.Client.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor.Services;
using Xunit;

namespace ValmeRex.Tests.Jobs;

/// <summary>
/// The desktop client's container, wired as 007's MainWindow wires it, against the test server.
/// Only the Windows adapters are replaced: the DPAPI secure store by <see cref="MemorySecureClientStore"/>,
/// the URI launcher by <see cref="RecordingUriLauncher"/>, the server profile store by 002's
/// SecureServerProfileStore seeded with the test server (as WpfServerProfileStore seeds it from
/// configuration), connectivity by 002's default, and the web view's navigation and JS runtime by
/// small stand-ins. The other WPF host services (zoom, sensor folder, updates, printing, browser
/// sign-in) are left out.
/// </summary>
internal sealed class DesktopClient : IAsyncDisposable
{
    public const string ProfileId = "test-server";

    private DesktopClient(ServiceProvider services, IServiceCollection registrations, string databasePath)
    {
        Services = services;
        Registrations = registrations;
        DatabasePath = databasePath;
    }

    public ServiceProvider Services { get; }
    public IServiceCollection Registrations { get; }
    public string DatabasePath { get; }

    public static string NewDataDirectory() =>
        Path.Combine(Path.GetTempPath(), "valmerex-desktop-" + Guid.NewGuid().ToString("N"));

    /// <summary>Builds the container; with <paramref name="initialize"/> it opens the database as WpfDatabaseInitializer does.</summary>
    public static async Task<DesktopClient> StartAsync(ServerFixture server, string? dataDirectory = null,
        MemorySecureClientStore? store = null, bool initialize = true)
    {
        dataDirectory ??= NewDataDirectory();
        Directory.CreateDirectory(dataDirectory);
        var databasePath = Path.Combine(dataDirectory, "clinic-cache.db3");
        store ??= new MemorySecureClientStore();
        // ServerProfile accepts plain HTTP only for the host name localhost.
        var profile = new ServerProfile(ProfileId, new Uri($"http://localhost:{new Uri(server.BaseUrl).Port}/"));

        IConfigurationRoot configuration = new ConfigurationBuilder().AddInMemoryCollection().Build();
        ServiceCollection services = new();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();
        // Stand in for the scoped navigation and JS runtime that AddWpfBlazorWebView registers.
        services.AddScoped<NavigationManager, WebViewNavigationManager>();
        services.AddScoped<IJSRuntime, NoPageJSRuntime>();
        services.AddMudServices();
        services.AddLocalization();
        services.AddSingleton(new HostMode { IsHybrid = true });
        services.AddSingleton<HybridRoutePolicy>();
        services.AddSingleton<CultureState>();
        services.AddScoped<ThemeState>();
        services.AddSingleton<IHostSessionBridge, HybridHostSessionBridge>();
        services.AddScoped<AppSessionState>();
        services.AddScoped<CircuitDataGate>();
        services.AddScoped<BackNavigation>();
        services.AddScoped<BranchSelection>();
        services.AddScoped<CurrencyFormatter>();
        services.AddSingleton<IncomingCallNotifier>();
        services.AddScoped<CallerIdLookup>();
        services.AddSingleton<ICallerIdDevice, NoOpCallerIdDevice>();
        services.AddSingleton<ISavedPasswordStore, NoOpSavedPasswordStore>();
        services.AddScoped<AuthenticationStateProvider, AppAuthenticationStateProvider>();
        services.AddAuthorizationCore();
        services.AddScoped<IStringLocalizer<AppStrings>, AppStringsLocalizer>();
        services.AddClinicUiLocalization();
        services.AddSingleton<ISecureClientStore>(store);
        services.AddSingleton<IServerProfileStore>(serviceProvider => new SecureServerProfileStore(
            serviceProvider.GetRequiredService<ISecureClientStore>(), [profile], allowInsecureLoopback: true));
        services.AddSingleton<IExternalUriLauncher, RecordingUriLauncher>();
        services.AddValmeRexSyncClient(options =>
        {
            options.MetadataDatabasePath = databasePath;
            options.AllowInsecureLoopback = true;
        });
        services.AddScoped(serviceProvider => serviceProvider.GetRequiredService<IEncryptedSqliteConnectionFactory>().OpenInitialized(databasePath));
        services.AddDbContext<ClientDbContext>((serviceProvider, options) =>
        {
            options.UseClinicSqlite(serviceProvider.GetRequiredService<SqliteConnection>(), contextOwnsConnection: false);
            options.AddInterceptors(serviceProvider.GetRequiredService<ClientDbContextSyncInterceptor>());
        });
        services.AddScoped<ServerDbContext>(serviceProvider => serviceProvider.GetRequiredService<ClientDbContext>());
        services.AddScoped<DbContext>(serviceProvider => serviceProvider.GetRequiredService<ClientDbContext>());
        services.AddSingleton(new TenantAccessor(TenantConstants.DefaultTenantId, "default"));
        services.AddSingleton<ITenantAccessor>(serviceProvider => serviceProvider.GetRequiredService<TenantAccessor>());
        services.AddOfflineCoreClientRepositories();
        services.AddOfflineCoreClientServices();
        services.AddOfflineCoreReporting();
        services.AddRemoteClinicServices();
        services.AddSingleton<IReportDesignerAddressProvider, NoOpReportDesignerAddressProvider>();
        services.AddLocalServiceOffloading();

        var client = new DesktopClient(services.BuildServiceProvider(validateScopes: true), services, databasePath);
        if (initialize)
            await client.InitializeDatabaseAsync();
        return client;
    }

    /// <summary>What WpfDatabaseInitializer does before the web view starts.</summary>
    public async Task<ClientDatabaseProvisioningResult> InitializeDatabaseAsync()
    {
        var result = await Services.GetRequiredService<IClientDatabaseProvisioningService>().EnsureReadyAsync();
        await using (await Services.GetRequiredService<IEncryptedSqliteConnectionFactory>().OpenAsync(DatabasePath))
        {
        }
        return result;
    }

    /// <summary>Signs in through ClientSessionManager and points the tenant accessor at the clinic, as HybridHostSessionBridge does.</summary>
    public async Task<LoginResponse> SignInAsync(string email, string password, Guid tenantId)
    {
        var response = await Services.GetRequiredService<IClientSessionManager>().LoginAsync(
            new LoginRequest { Username = email, Password = password, TenantId = tenantId });
        Assert.True(response.Success, response.Message);
        Assert.False(response.RequiresOnboarding, response.Message);
        Services.GetRequiredService<TenantAccessor>().SetTenant(response.Tenant!.Id, response.Tenant.Key);
        return response;
    }

    public Task<LoginResponse> SignInAsync(ClinicSession clinic) => SignInAsync(clinic.Email, clinic.Password, clinic.TenantId);

    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        await using var scope = Services.CreateAsyncScope();
        return await action(scope.ServiceProvider);
    }

    public async ValueTask DisposeAsync()
    {
        await Services.DisposeAsync();
        SqliteConnection.ClearAllPools();
    }
}

/// <summary>Stands in for the desktop's DPAPI-protected store (WpfDpapiSecureClientStore): kept in memory.</summary>
internal sealed class MemorySecureClientStore : ISecureClientStore
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    /// <summary>The stored refresh token of the (single) server profile, if any.</summary>
    public string? RefreshToken => _values.FirstOrDefault(v => v.Key.StartsWith("valmerex.client.refresh.", StringComparison.Ordinal)).Value;

    public Task<string?> GetAsync(string key, CancellationToken cancellationToken = default) =>
        Task.FromResult(_values.TryGetValue(key, out var value) ? value : null);

    public Task SetAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        _values[key] = value;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        _values.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}

/// <summary>Stands in for the BlazorWebView's navigation manager (0.0.0.0 is the web view's app origin).</summary>
internal sealed class WebViewNavigationManager : NavigationManager
{
    public WebViewNavigationManager() => Initialize("https://0.0.0.0/", "https://0.0.0.0/");
}

/// <summary>Stands in for the web view's JS runtime: there is no page in these tests, so no call reaches it.</summary>
internal sealed class NoPageJSRuntime : IJSRuntime
{
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        throw new NotSupportedException("No web view page is loaded.");

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
        throw new NotSupportedException("No web view page is loaded.");
}

/// <summary>Stands in for WpfExternalUriLauncher: records the address instead of opening a browser.</summary>
internal sealed class RecordingUriLauncher : IExternalUriLauncher
{
    public List<Uri> Opened { get; } = [];

    public Task OpenAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        Opened.Add(uri);
        return Task.CompletedTask;
    }
}
