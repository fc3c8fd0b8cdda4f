/*
 * Configures and starts the server. AddValmeRexServer runs on the builder, and
 * PrepareDatabaseAsync and MapValmeRexServer run on the built app. Registration covers the data
 * contexts, options, business services, workers and a policy scheme that picks cookie or bearer
 * authentication from each request's Authorization header. The pipeline authenticates first, then
 * TenantClaimMiddleware copies the tenant from the claims into the scoped TenantAccessor before
 * authorization runs.
 */
using System.Reflection;
using System.Security.Claims;
using System.Text;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Repositories;
using ValmeRex.Data.Tenancy;
using ValmeRex.Reporting;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.Messaging;
using ValmeRex.Services.Remoting;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;

namespace ValmeRex.Server;

/// <summary>
/// The server's start: registers the data layer, the 005 business services, reporting, the client
/// API, the web UI and the background workers, creates the schema and maps the routes.
/// </summary>
public static class ServerSetup
{
    public const string BearerScheme = JwtBearerDefaults.AuthenticationScheme;
    public const string CookieScheme = CookieAuthenticationDefaults.AuthenticationScheme;
    /// <summary>
    /// The name of the policy scheme that chooses between bearer and cookie for each request.
    /// </summary>
    private const string HostScheme = "ValmeRex";

    public static WebApplicationBuilder AddValmeRexServer(this WebApplicationBuilder builder)
    {
        var services = builder.Services;
        var configuration = builder.Configuration;
        // Startup fails at once when the connection string is missing.
        var connectionString = configuration.GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("ConnectionStrings:DefaultConnection is not set.");
        // Both contexts use the same connection string and provider, with PostgreSql as the
        // default provider.
        var provider = configuration["Database:Provider"] ?? "PostgreSql";
        // The UI's _content files are served from the build output too, not only when published.
        builder.WebHost.UseStaticWebAssets();

        services.AddDbContext<ServerDbContext>(o => o.UseClinicDatabase(connectionString, provider));
        services.AddDbContext<ClinicDbContext>(o => o.UseClinicDatabase(connectionString, provider));
        // There is one accessor per request, starting with no tenant. The interface registration
        // below resolves this same instance, so whatever the middleware or ForOwnTenantAsync sets
        // is what ITenantAccessor consumers see.
        services.AddScoped(_ => new TenantAccessor(null, null));
        services.AddScoped<ITenantAccessor>(sp => sp.GetRequiredService<TenantAccessor>());
        services.AddServerRepositories();

        services.Configure<StripeOptions>(configuration.GetSection("Stripe"));
        services.Configure<PaymobOptions>(configuration.GetSection("Paymob"));
        services.Configure<WhatsAppOptions>(configuration.GetSection(WhatsAppOptions.SectionName));
        services.Configure<EmailOptions>(configuration.GetSection("Email"));
        services.Configure<TenantInvitationOptions>(configuration.GetSection("Invitations"));
        services.Configure<GoogleSignInOptions>(configuration.GetSection(GoogleSignInOptions.SectionName));
        services.Configure<JwtOptions>(configuration.GetSection(JwtOptions.SectionName));

        // TryAdd leaves in place any TimeProvider a host registered before this call.
        services.TryAddSingleton(TimeProvider.System);
        services.AddClinicServices();
        services.AddSmsGateway(configuration);
        services.AddReporting();
        services.AddScoped<IClientSessionService, ClientSessionService>();
        services.AddSingleton<IClientAccessTokenIssuer, JwtClientAccessTokenIssuer>();
        services.AddScoped<RemoteServiceDispatcher>();
        services.AddScoped<ISyncV2Service, SyncV2Service>();

        services.AddHealthChecks().AddCheck<ClinicDbHealthCheck>("database");
        services.AddHostedService<ClinicMaintenanceService>();
        services.AddHostedService<WhatsAppWorker>();
        services.AddHostedService<SubscriptionRenewalReminderWorker>();
        services.AddHostedService<BackupWorker>();

        // Bound once here, from the configuration as it stands at registration, for the bearer
        // validation below.
        var jwt = configuration.GetSection(JwtOptions.SectionName).Get<JwtOptions>() ?? new JwtOptions();
        // Bearer requests (the desktop client) and cookie requests (the web UI) share one default scheme.
        var authentication = services.AddAuthentication(o =>
            {
                // Both default and challenge go to the policy scheme. It forwards to the bearer
                // handler when the Authorization header starts with "Bearer ", in any case, and to
                // the cookie handler otherwise.
                o.DefaultScheme = HostScheme;
                o.DefaultChallengeScheme = HostScheme;
            })
            .AddPolicyScheme(HostScheme, HostScheme, o => o.ForwardDefaultSelector = context =>
                context.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                    ? BearerScheme
                    : CookieScheme)
            .AddCookie(CookieScheme, o =>
            {
                // Unauthenticated cookie requests are sent to /login, and forbidden ones to the
                // site root.
                o.LoginPath = "/login";
                o.AccessDeniedPath = "/";
            })
            .AddJwtBearer(BearerScheme, o =>
            {
                // Claim types stay exactly as written in the token, so names such as "TenantId"
                // and "SessionFamilyId" are found as is.
                o.MapInboundClaims = false;
                // Tokens must match the configured issuer and audience and be signed with the
                // UTF-8 bytes of SigningKey.
                o.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidIssuer = jwt.Issuer,
                    ValidAudience = jwt.Audience,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.SigningKey)),
                    NameClaimType = ClaimTypes.Name,
                    RoleClaimType = ClaimTypes.Role
                };
            });
        // Without a configured section, neither the Google handler nor the External cookie scheme
        // is registered.
        var google = configuration.GetSection(GoogleSignInOptions.SectionName).Get<GoogleSignInOptions>();
        if (google?.IsConfigured == true)
        {
            authentication.AddGoogle(o =>
            {
                o.ClientId = google.ClientId!;
                o.ClientSecret = google.ClientSecret!;
                // Google's result is written to the External cookie, which SignInExternalAsync
                // reads and then clears.
                o.SignInScheme = ExternalSignInEndpoints.ExternalScheme;
                o.CallbackPath = "/auth/google/callback";
                // Each endpoint can be overridden from configuration. Otherwise the handler's
                // built-in default stays.
                o.AuthorizationEndpoint = configuration["Authentication:Google:AuthorizationEndpoint"] ?? o.AuthorizationEndpoint;
                o.TokenEndpoint = configuration["Authentication:Google:TokenEndpoint"] ?? o.TokenEndpoint;
                o.UserInformationEndpoint = configuration["Authentication:Google:UserInformationEndpoint"] ?? o.UserInformationEndpoint;
                // Copies the email_verified field of the user info into a claim of the same name
                // for SignInExternalAsync to read.
                o.ClaimActions.MapJsonKey(ExternalSignInEndpoints.EmailVerifiedClaim, ExternalSignInEndpoints.EmailVerifiedClaim);
            });
            authentication.AddCookie(ExternalSignInEndpoints.ExternalScheme);
        }
        services.AddAuthorization(o =>
        {
            o.AddClientSessionPolicies();
            o.AddPagePolicies();
        });
        services.AddValmeRexWebUi();
        return builder;
    }

    /// <summary>
    /// Creates the schema with the migrations of ValmeRex.Data.PostgreSqlMigrations and seeds the
    /// lookups, the platform admin and the system report templates.
    /// </summary>
    public static async Task PrepareDatabaseAsync(this WebApplication app, CancellationToken cancellationToken = default)
    {
        // Runs in its own scope because the scoped DbContext and services are resolved outside any
        // request.
        await using var scope = app.Services.CreateAsyncScope();
        var provider = scope.ServiceProvider;
        var context = provider.GetRequiredService<ServerDbContext>();
        // Seeding is passed to the bootstrapper as a callback that receives its token. The admin
        // seed runs before the report templates.
        await PostgreSqlDatabaseBootstrapper.RunAsync(context, async ct =>
        {
            await provider.GetRequiredService<IPlatformAdminAuthService>().EnsureSeedAdminAsync(ct);
            await provider.GetRequiredService<IReportTemplateService>().SeedSystemTemplatesAsync(ct);
        }, cancellationToken);
    }

    public static WebApplication MapValmeRexServer(this WebApplication app)
    {
        // Read here, with the host's configuration complete (the tests add theirs after setup).
        ConfigureStripeClient(app.Configuration);
        // Order matters here. Authentication fills User, the tenant middleware reads its claims,
        // and authorization then sees the tenant already set.
        app.UseAuthentication();
        app.UseMiddleware<TenantClaimMiddleware>();
        app.UseAuthorization();
        app.UseAntiforgery();

        app.MapStaticAssets();
        app.MapHealthChecks("/health");
        app.MapClientSessionEndpoints();
        app.MapPlatformEndpoints();
        app.MapRemoteEndpoints();
        app.MapSyncEndpoints();
        app.MapWebhookEndpoints();
        app.MapExternalSignInEndpoints();
        app.MapValmeRexWebUi();
        return app;
    }

    /// <summary>
    /// Every repository interface of ValmeRex.Data bound to the class that implements it, plus the
    /// generic repository, over the clinic context.
    /// </summary>
    private static IServiceCollection AddServerRepositories(this IServiceCollection services)
    {
        // A plain DbContext request resolves to the clinic context, so the generic repository and
        // anything else asking for DbContext work on ClinicDbContext.
        services.AddScoped<Microsoft.EntityFrameworkCore.DbContext>(sp => sp.GetRequiredService<ClinicDbContext>());
        services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
        var assembly = typeof(Repository<>).Assembly;
        // Only concrete, non-generic classes are considered, because the open generic Repository<>
        // is registered above.
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            // A class is registered under each non-generic interface whose name ends with
            // "Repository" and that shares IRepository<>'s namespace. A class with two such
            // interfaces is registered under both.
            foreach (var contract in type.GetInterfaces().Where(i => !i.IsGenericType && i.Name.EndsWith("Repository", StringComparison.Ordinal)
                         && i.Namespace == typeof(IRepository<>).Namespace))
                services.AddScoped(contract, type);
        }
        return services;
    }

    /// <summary>
    /// Points Stripe.net at Stripe:ApiBase when set (the local stand-in in development and tests).
    /// </summary>
    private static void ConfigureStripeClient(IConfiguration configuration)
    {
        // Both values must be set. If either is blank, Stripe.net keeps its default client.
        var apiBase = configuration["Stripe:ApiBase"];
        var key = configuration["Stripe:SecretKey"];
        if (string.IsNullOrWhiteSpace(apiBase) || string.IsNullOrWhiteSpace(key))
            return;
        Stripe.StripeConfiguration.ApiKey = key;
        // The API, files and connect bases all point to the same configured URL.
        Stripe.StripeConfiguration.StripeClient = new Stripe.StripeClient(key, apiBase: apiBase, filesBase: apiBase, connectBase: apiBase);
    }
}

/// <summary>Jwt section: the client access tokens that the desktop client carries.</summary>
public sealed class JwtOptions
{
    public const string SectionName = "Jwt";
    public string Issuer { get; set; } = "ValmeRex";
    public string Audience { get; set; } = "ValmeRex.Client";
    public string SigningKey { get; set; } = string.Empty;
    /// <summary>
    /// The default lifetime of a client access token, in minutes.
    /// </summary>
    public int AccessTokenMinutes { get; set; } = 15;
}

/// <summary>Sets the request's TenantAccessor from the signed-in user's TenantId and TenantKey claims.</summary>
public sealed class TenantClaimMiddleware(RequestDelegate next)
{
    /// <summary>
    /// Only a parseable, non-empty TenantId sets the tenant. TenantKey may be absent and is then
    /// passed as null, and the next middleware runs in every case.
    /// </summary>
    public Task InvokeAsync(HttpContext context, TenantAccessor tenantAccessor)
    {
        if (Guid.TryParse(context.User.FindFirst("TenantId")?.Value, out var tenantId) && tenantId != Guid.Empty)
            tenantAccessor.SetTenant(tenantId, context.User.FindFirst("TenantKey")?.Value);
        return next(context);
    }
}
