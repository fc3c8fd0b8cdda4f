using ValmeRex.Reporting.Interfaces;
using ValmeRex.ReportDesigner;
using ValmeRex.Services;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Localization;
using MudBlazor.Services;

namespace ValmeRex.Server;

/// <summary>
/// The 006 pages served as a Blazor Server app (HostMode.IsHybrid = false): the same services the
/// desktop window registers, with the web's own session bridge, printing and no-op device adapters.
/// </summary>
public static class WebUi
{
    public static IServiceCollection AddValmeRexWebUi(this IServiceCollection services)
    {
        services.AddRazorComponents().AddInteractiveServerComponents();
        services.AddCascadingAuthenticationState();
        services.AddHttpContextAccessor();
        services.AddMudServices();
        services.AddLocalization();
        services.AddSingleton(new HostMode { IsHybrid = false });
        services.AddSingleton<HybridRoutePolicy>();
        services.AddScoped<CultureState>();
        services.AddScoped<ThemeState>();
        services.AddSingleton<WebSignInTickets>();
        services.AddScoped<IHostSessionBridge, ServerHostSessionBridge>();
        services.AddScoped<AppSessionState>();
        services.AddScoped<CircuitDataGate>();
        services.AddScoped<BackNavigation>();
        services.AddScoped<BranchSelection>();
        services.AddScoped<CurrencyFormatter>();
        services.AddSingleton<IncomingCallNotifier>();
        services.AddScoped<CallerIdLookup>();
        services.AddSingleton<ICallerIdDevice, NoOpCallerIdDevice>();
        services.AddSingleton<ISensorFolderImporter, NoOpSensorFolderImporter>();
        services.AddSingleton<IZoomHostController, NoOpZoomHostController>();
        services.AddSingleton<IAppUpdateChecker, NoOpAppUpdateChecker>();
        services.AddSingleton<ISavedPasswordStore, NoOpSavedPasswordStore>();
        services.AddSingleton<IClientConnectivity, ServerConnectivity>();
        services.AddScoped<IStringLocalizer<AppStrings>, AppStringsLocalizer>();
        services.AddClinicUiLocalization();
        services.AddScoped<IReportPrintService, BrowserReportPrintService>();
        services.AddScoped<IReportDesignerAddressProvider, ServerReportDesignerAddressProvider>();
        return services;
    }

    public static WebApplication MapValmeRexWebUi(this WebApplication app)
    {
        // The UI language chosen in the user menu is kept in the culture cookie; each request, and
        // so each circuit (CultureState starts from it), reads it. Without it the server's own
        // culture stays.
        var cultures = ClinicCultures.Supported.Select(ClinicCultures.Get).ToList();
        app.UseRequestLocalization(o =>
        {
            o.SupportedCultures = cultures;
            o.SupportedUICultures = cultures;
            o.RequestCultureProviders = [new CookieRequestCultureProvider()];
        });
        app.MapGet("/culture", (string name, string? returnUrl, HttpContext http) =>
        {
            if (ClinicCultures.Supported.Contains(name))
                http.Response.Cookies.Append(CookieRequestCultureProvider.DefaultCookieName,
                    CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(name)),
                    new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1), IsEssential = true });
            return Results.LocalRedirect(WebSessionEndpoints.IsLocal(returnUrl) ? returnUrl! : "/");
        }).AllowAnonymous();
        app.MapWebSessionEndpoints();
        app.MapReportDesignerStandIn();
        app.MapRazorComponents<App>()
            .AddInteractiveServerRenderMode();
        return app;
    }
}

/// <summary>The server host is always connected to its own database.</summary>
public sealed class ServerConnectivity : IClientConnectivity
{
    public bool IsOnline => true;
    public event EventHandler<bool>? ConnectivityChanged { add { } remove { } }
}

/// <summary>The report designer (stubs/ReportDesigner) is served by this site, at its own address.</summary>
public sealed class ServerReportDesignerAddressProvider(NavigationManager navigation) : IReportDesignerAddressProvider
{
    public Task<string?> GetBaseUrlAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<string?>(navigation.BaseUri.TrimEnd('/'));
}
