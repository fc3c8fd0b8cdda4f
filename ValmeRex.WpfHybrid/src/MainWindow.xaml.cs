/*
 * Hosts the Blazor UI in a WPF window and builds the single service container that the web view,
 * the encrypted SQLite client cache and the sync client share. The constructor styles the web
 * view, reads optional settings and registers services. It then blocks until the database is
 * initialized and the hosted services are started, and only then hands the container to the web
 * view. Activation requests a sync at most once a minute. Closing is cancelled once so sync can
 * stop and the container can be disposed asynchronously, after which the window closes itself
 * again.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Repositories;
using ValmeRex.Data.Tenancy;
using ValmeRex.Reporting;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Persistence;
using ValmeRex.WpfHybrid.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MudBlazor.Services;
using Microsoft.Web.WebView2.Core;

namespace ValmeRex.WpfHybrid;

public partial class MainWindow : Window
{
    /// <summary>
    /// Dark background shown while the web view loads; the first completed navigation replaces it
    /// with white.
    /// </summary>
    private static readonly System.Drawing.Color SplashColor = System.Drawing.Color.FromArgb(0, 60, 144);

    /// <summary>
    /// Null if startup threw before the container was built, and reset to null once shutdown
    /// finishes.
    /// </summary>
    private ServiceProvider? _serviceProvider;
    /// <summary>
    /// Set by the first close request; it stops activation syncs and makes repeated close requests
    /// only cancel.
    /// </summary>
    private bool _shutdownInProgress;
    /// <summary>
    /// Lets the Close queued at the end of shutdown pass through instead of being cancelled again.
    /// </summary>
    private bool _shutdownComplete;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first activation always passes the one-minute throttle.
    /// </summary>
    private DateTime _lastActivationSyncUtc;

    public MainWindow()
    {
        // Called before the try block, so an exception here is not caught by the startup error
        // handler below.
        ClientModelWarmup.Start();

        try
        {
            InitializeComponent();
            // Subscribes to web view initialization before Services is assigned, so the handler is
            // in place before the first page loads.
            ConfigureWebView();

            // The settings file is optional; when a key is missing, the defaults passed to
            // GetValue below are used.
            IConfigurationRoot configuration = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .Build();
            string appDataDirectory = App.DataDirectory;
            // Must exist before the culture file and the database file inside it are read or
            // written.
            Directory.CreateDirectory(appDataDirectory);
            string databasePath = Path.Combine(appDataDirectory, "clinic-cache.db3");

            ServiceCollection services = new();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddLogging();
            services.AddWpfBlazorWebView();
            services.AddMudServices();
            services.AddLocalization();
            services.AddSingleton(new HostMode { IsHybrid = true });
            services.AddSingleton<HybridRoutePolicy>();
            // The language chosen in the user menu is kept in the data folder for the next start.
            string culturePath = Path.Combine(appDataDirectory, "culture.txt");
            CultureState cultureState = new();
            // With no saved file, null is passed; a saved name has surrounding whitespace and
            // newlines trimmed.
            cultureState.SetCulture(File.Exists(culturePath) ? File.ReadAllText(culturePath).Trim() : null);
            // Every culture change overwrites the file with the current name.
            cultureState.Changed += () => File.WriteAllText(culturePath, cultureState.CurrentCultureName);
            services.AddSingleton(cultureState);
            services.AddScoped<ThemeState>();
            services.AddSingleton<IHostSessionBridge, HybridHostSessionBridge>();
            // Bound to this window's blazorWebView, which exists only after InitializeComponent.
            services.AddSingleton<IZoomHostController>(new WpfZoomHostController(blazorWebView));
            services.AddScoped<AppSessionState>();
            services.AddScoped<CircuitDataGate>();
            services.AddScoped<BackNavigation>();
            services.AddScoped<BranchSelection>();
            services.AddScoped<CurrencyFormatter>();
            services.AddSingleton<IncomingCallNotifier>();
            services.AddScoped<CallerIdLookup>();
            services.AddSingleton<ICallerIdDevice, NoOpCallerIdDevice>();
            services.AddSingleton<ISensorFolderImporter>(serviceProvider => new WpfSensorFolderImporter(
                serviceProvider.GetRequiredService<IServiceScopeFactory>(),
                serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<WpfSensorFolderImporter>>(),
                appDataDirectory));
            services.AddSingleton<IAppUpdateChecker, VelopackAppUpdateChecker>();
            services.AddSingleton<ISavedPasswordStore, NoOpSavedPasswordStore>();
            services.AddScoped<AuthenticationStateProvider, AppAuthenticationStateProvider>();
            services.AddAuthorizationCore(options => options.AddPagePolicies());
            services.AddScoped<IStringLocalizer<AppStrings>, AppStringsLocalizer>();
            services.AddClinicUiLocalization();
            services.AddSingleton<ISecureClientStore, WpfDpapiSecureClientStore>();
            services.AddSingleton<IServerProfileStore, WpfServerProfileStore>();
            services.AddSingleton<IExternalUriLauncher, WpfExternalUriLauncher>();
            services.AddSingleton<IExternalBrowserSignIn, WpfExternalBrowserSignIn>();
            services.AddSingleton<IClientConnectivity, WpfClientConnectivity>();
            // Without settings, insecure loopback stays off, the foreground interval is 5 minutes
            // and the save debounce is 2 seconds.
            services.AddValmeRexSyncClient(options =>
            {
                options.MetadataDatabasePath = databasePath;
                options.AllowInsecureLoopback = configuration.GetValue("ClientSync:AllowInsecureLoopback", false);
                options.ForegroundInterval = configuration.GetValue("ClientSync:ForegroundInterval", TimeSpan.FromMinutes(5));
                options.SaveDebounce = configuration.GetValue("ClientSync:SaveDebounce", TimeSpan.FromSeconds(2));
            });
            services.AddSingleton(new WpfClientDatabaseLocation(databasePath));
            // Each scope opens its own connection to the same file; the context below uses it with
            // contextOwnsConnection false, so the container disposes it when the scope ends.
            services.AddScoped(serviceProvider => serviceProvider.GetRequiredService<IEncryptedSqliteConnectionFactory>().OpenInitialized(databasePath));
            services.AddDbContext<ClientDbContext>((serviceProvider, options) =>
            {
                options.UseClinicSqlite(serviceProvider.GetRequiredService<SqliteConnection>(), contextOwnsConnection: false);
                options.AddInterceptors(serviceProvider.GetRequiredService<ClientDbContextSyncInterceptor>());
            });
            // Within a scope, ServerDbContext and DbContext resolve to the same ClientDbContext
            // instance, so all three share one change tracker and connection.
            services.AddScoped<ServerDbContext>(serviceProvider => serviceProvider.GetRequiredService<ClientDbContext>());
            services.AddScoped<DbContext>(serviceProvider => serviceProvider.GetRequiredService<ClientDbContext>());
            // One fixed default tenant; the interface registration on the next line returns this
            // same instance.
            services.AddSingleton(new TenantAccessor(TenantConstants.DefaultTenantId, "default"));
            services.AddSingleton<ITenantAccessor>(serviceProvider => serviceProvider.GetRequiredService<TenantAccessor>());
            services.AddOfflineCoreClientRepositories();
            services.AddOfflineCoreClientServices();
            services.AddOfflineCoreReporting();
            services.AddRemoteClinicServices();
            // Null when Printing:PrinterName is absent, and passed on unchanged to the print
            // service.
            string? printerName = configuration["Printing:PrinterName"];
            services.AddScoped<IReportPrintService>(serviceProvider => new WpfReportPrintService(
                serviceProvider.GetRequiredService<IReportRenderService>(),
                printerName));
            services.AddSingleton<IReportDesignerAddressProvider, NoOpReportDesignerAddressProvider>();
            services.AddSingleton<WpfDatabaseInitializer>();
            services.AddLocalServiceOffloading();
            // With scope validation on, resolving a scoped service from the root provider throws
            // instead of silently creating a long-lived instance.
            _serviceProvider = services.BuildServiceProvider(validateScopes: true);
            // The encrypted database must be open before the web view starts and a page resolves a
            // DbContext; run off the UI thread so its awaits cannot deadlock on it.
            Task.Run(() => _serviceProvider.GetRequiredService<WpfDatabaseInitializer>().InitializeAsync()).GetAwaiter().GetResult();
            // The sync runtime runs from the start, so a restored session's saves and the activation
            // sync reach the server; sign-in would otherwise be the only thing starting it.
            Task.Run(() => _serviceProvider.StartHostedServicesAsync()).GetAwaiter().GetResult();
            blazorWebView.Services = _serviceProvider;
            // Resolving the singleton here runs its construction at startup rather than on first
            // use.
            _ = _serviceProvider.GetRequiredService<ISensorFolderImporter>();

            // Both handlers are attached only when startup succeeds; after a failure, closing
            // follows the default path.
            Closing += OnClosingAsync;
            Activated += OnActivated;
        }
        catch (Exception exception)
        {
            // The details go both to crash.log in the data folder and to an error dialog; the
            // window stays constructed.
            string details = ExceptionDisplay.BuildDetails("Startup failed.", exception);
            File.WriteAllText(Path.Combine(App.DataDirectory, "crash.log"), details);
            ExceptionDisplay.Show("ValmeRex Startup Error", "Startup failed.", exception);
        }
    }

    private void ConfigureWebView()
    {
        blazorWebView.BlazorWebViewInitialized += (_, args) =>
        {
            // Without a core web view there is nothing to configure.
            if (args.WebView.CoreWebView2 is null)
            {
                return;
            }

            // Marking downloads as handled hides WebView2's default download dialog.
            args.WebView.CoreWebView2.DownloadStarting += (_, downloadArgs) => downloadArgs.Handled = true;
            // Turns off the user's zoom gestures in the browser control.
            args.WebView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            args.WebView.DefaultBackgroundColor = SplashColor;
            // Runs on every completed navigation; after the first, setting white again changes
            // nothing.
            args.WebView.CoreWebView2.NavigationCompleted += (_, _) =>
            {
                args.WebView.DefaultBackgroundColor = System.Drawing.Color.White;
                Background = System.Windows.Media.Brushes.White;
            };
        };
    }

    private void OnActivated(object? sender, EventArgs args)
    {
        // Skips while shutting down, within a minute of the last request (for example, a sync at
        // 10:00:00 blocks an activation at 10:00:40), or before the database is initialized.
        if (_shutdownInProgress ||
            DateTime.UtcNow - _lastActivationSyncUtc < TimeSpan.FromMinutes(1) ||
            _serviceProvider?.GetService<WpfDatabaseInitializer>()?.IsInitialized != true)
        {
            return;
        }

        // Stamped before the request, so even a request that fails still holds off the next
        // minute's activations.
        _lastActivationSyncUtc = DateTime.UtcNow;
        // Fire-and-forget; if no sync runtime is registered, nothing is requested.
        _ = _serviceProvider.GetService<IClientSyncRuntime>()?.RequestSyncAsync();
    }

    private async void OnClosingAsync(object? sender, System.ComponentModel.CancelEventArgs args)
    {
        // The Close queued after shutdown reaches this branch and is allowed to close the window.
        if (_shutdownComplete || _serviceProvider is null)
        {
            return;
        }

        // The first close is cancelled so the asynchronous stop can finish; the window is closed
        // again afterwards.
        args.Cancel = true;
        if (_shutdownInProgress)
        {
            return;
        }

        _shutdownInProgress = true;

        try
        {
            try
            {
                if (_serviceProvider.GetService<IClientSyncRuntime>() is { } clientSync)
                {
                    // Sync is stopped before the container is disposed, while its dependencies
                    // still exist.
                    await clientSync.StopAsync();
                }

                await _serviceProvider.DisposeAsync();
            }
            catch
            {
                // Closing should not fail because a background service or service scope reports an error.
            }
        }
        finally
        {
            // Runs even if stopping or disposal throws, so the window can always close.
            _serviceProvider = null;
            _shutdownComplete = true;
            // Queued through the dispatcher rather than called from inside this Closing handler;
            // the second pass then sees _shutdownComplete.
            _ = Dispatcher.InvokeAsync(Close);
        }
    }
}
