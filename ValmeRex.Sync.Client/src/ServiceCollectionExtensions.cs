/*
 * Wires the sync client into dependency injection. Both AddValmeRexSyncClient overloads register
 * the options and then call AddCore, which adds named HTTP clients, encrypted SQLite access, the
 * sync store, session manager, coordinator and runtime as singletons, and enrols the runtime as a
 * hosted service. AddRemoteClinicServices replaces four clinic service interfaces with hybrid
 * implementations that read locally and write remotely. AddLocalServiceOffloading wraps existing
 * scoped registrations in decorators that share a LocalServiceCallGate, and it sees only
 * registrations already added, so it must run after those services are registered.
 * StartHostedServicesAsync starts the hosted services when no generic host does it.
 */
using System.Net;
using ValmeRex.Data;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Offloading;
using ValmeRex.Sync.Client.Persistence;
using ValmeRex.Sync.Client.Remoting;
using ValmeRex.Sync.Client.Services;
using ValmeRex.Sync.Client.Session;
using ValmeRex.Sync.Client.Transport;
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client;
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddValmeRexSyncClient(this IServiceCollection services, Action<ClientSyncOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);
        services.AddOptions<ClientSyncOptions>().Configure(configure);
        return AddCore(services);
    }
    public static IServiceCollection AddValmeRexSyncClient(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        services.AddOptions<ClientSyncOptions>().Bind(configuration.GetSection(ClientSyncOptions.SectionName));
        return AddCore(services);
    }
    public static IServiceCollection AddRemoteClinicServices(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // The remote client allows two minutes, longer than the 60 seconds of the sync and session
        // clients.
        services.AddHttpClient("ValmeRex.Client.Remote", client => client.Timeout = TimeSpan.FromMinutes(2));
        services.TryAddSingleton<RemoteServiceInvoker>();
        GeneratedRemoteServices.Register(services);
        services.TryAddScoped<RemoteWriteSync>();
        AddReadLocalWriteRemote<IMedicationService, OfflineMedicationReferenceService, RemoteMedicationService, HybridMedicationService>(services);
        AddReadLocalWriteRemote<IEmployeeService, OfflineEmployeeReferenceService, RemoteEmployeeService, HybridEmployeeService>(services);
        AddReadLocalWriteRemote<IBookingResourceService, OfflineBookingResourceReferenceService, RemoteBookingResourceService, HybridBookingResourceService>(services);
        AddReadLocalWriteRemote<ITreatmentSeriesService, OfflineTreatmentSeriesReferenceService, RemoteTreatmentSeriesService, HybridTreatmentSeriesService>(services);
        return services;
    }

    public static IServiceCollection AddLocalServiceOffloading(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddScoped<LocalServiceCallGate>();
        foreach (var (service, decorate) in LocalServiceOffloading.Decorators)
        {
            // The last non-keyed registration is the one the container resolves for a single
            // service, so that is the one wrapped.
            var registration = services.LastOrDefault(descriptor =>
                descriptor.ServiceType == service && !descriptor.IsKeyedService);
            // Absent or non-scoped registrations are left exactly as they were.
            if (registration is null || registration.Lifetime != ServiceLifetime.Scoped) continue;

            Func<IServiceProvider, object> resolve;
            // The concrete type is registered as itself so the decorator can build the inner
            // instance without resolving the interface, which after the swap would resolve the
            // decorator again and recurse. TryAdd keeps any existing registration of that concrete
            // type.
            if (registration.ImplementationType is { } implementation)
            {
                services.TryAdd(ServiceDescriptor.Scoped(implementation, implementation));
                resolve = provider => provider.GetRequiredService(implementation);
            }
            else if (registration.ImplementationFactory is { } factory)
            {
                resolve = factory;
            }
            else
            {
                continue;
            }
            // RemoveAll drops every registration of the interface, not just the wrapped one, so
            // afterwards only the decorator remains. The inner service is created only when the
            // decorator invokes its delegate.
            services.RemoveAll(service);
            services.Add(ServiceDescriptor.Scoped(service, provider =>
                decorate(() => resolve(provider), provider.GetRequiredService<LocalServiceCallGate>())));
        }
        return services;
    }

    private static void AddReadLocalWriteRemote<TService, TLocal, TRemote, THybrid>(IServiceCollection services)
        where TService : class
        where TLocal : class, TService
        where TRemote : class, TService
        where THybrid : class, TService
    {
        // TryAddScoped keeps existing concrete registrations. Replace removes the first
        // registration of TService and appends the hybrid, so the hybrid is resolved while the
        // local and remote types stay available for it to use.
        services.TryAddScoped<TLocal>();
        services.TryAddScoped<TRemote>();
        services.Replace(ServiceDescriptor.Scoped<TService, THybrid>());
    }
    private static IServiceCollection AddCore(IServiceCollection services)
    {
        // TryAdd lets a host or test register its own TimeProvider beforehand.
        services.TryAddSingleton(TimeProvider.System);
        // Only the sync client decompresses gzip and deflate responses; the session client uses
        // the default handler.
        services.AddHttpClient("ValmeRex.Sync.V2", client => client.Timeout = TimeSpan.FromSeconds(60))
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            });
        services.AddHttpClient("ValmeRex.Client.Session", client => client.Timeout = TimeSpan.FromSeconds(60));
        services.TryAddSingleton<SecureStoreDatabaseKeyProvider>();
        // This and the later factory registrations forward to one concrete singleton, so the
        // interface and the concrete type share a single instance and its state.
        services.TryAddSingleton<IClientDatabaseKeyProvider>(provider => provider.GetRequiredService<SecureStoreDatabaseKeyProvider>());
        services.TryAddSingleton<IEncryptedSqliteConnectionFactory, Sqlite3McConnectionFactory>();
        services.TryAddSingleton<IClientProtocolActivationGate, ClientProtocolActivationGate>();
        services.TryAddSingleton<IClientDatabaseMigrationService, SqliteEncryptionMigrationService>();
        services.TryAddSingleton<IClientDatabaseProvisioningService, ClientDatabaseProvisioningService>();
        services.TryAddSingleton<ClientOutboxSuppression>();
        services.TryAddSingleton<IClientOutboxSuppression>(provider => provider.GetRequiredService<ClientOutboxSuppression>());
        services.TryAddSingleton<SqliteClientSyncStore>();
        services.TryAddSingleton<IClientSyncStore>(provider => provider.GetRequiredService<SqliteClientSyncStore>());
        services.TryAddSingleton<IClientMutationCapture, ClientMutationCapture>();
        services.TryAddSingleton<ClientDbContextSyncInterceptor>();
        services.TryAddSingleton<IClientSyncChangeApplier, EfClientSyncChangeApplier>();
        services.TryAddSingleton<ClientSessionManager>();
        services.TryAddSingleton<IClientOnboarding>(provider => provider.GetRequiredService<ClientSessionManager>());
        services.TryAddSingleton<IClientSessionManager>(provider => provider.GetRequiredService<ClientSessionManager>());
        // These two forward through IClientSessionManager, not directly to ClientSessionManager,
        // so they follow whatever IClientSessionManager registration was added first.
        services.TryAddSingleton<IClientTokenProvider>(provider => provider.GetRequiredService<IClientSessionManager>());
        services.TryAddSingleton<IClientSyncContextProvider>(provider => provider.GetRequiredService<IClientSessionManager>());
        services.TryAddSingleton<IOnlineModuleLauncher, ClientOnlineModuleLauncher>();
        services.TryAddSingleton<ISyncV2Transport, SyncV2HttpTransport>();
        services.TryAddSingleton<ClientSyncCoordinator>();
        services.TryAddSingleton<IClientSyncCoordinator>(provider => provider.GetRequiredService<ClientSyncCoordinator>());
        services.TryAddSingleton<IClientConnectivity, DefaultClientConnectivity>();
        services.TryAddSingleton<ClientSyncRuntime>();
        services.TryAddSingleton<IClientSyncRuntime>(provider => provider.GetRequiredService<ClientSyncRuntime>());
        services.TryAddSingleton<ISyncNotificationClient, SyncNotificationClient>();
        // This stops a second enrolment when AddCore runs more than once. It matches either a type
        // registration of ClientSyncRuntime or a factory whose method is ResolveHostedRuntime.
        if (!services.Any(descriptor => descriptor.ServiceType == typeof(IHostedService) &&
                                        (descriptor.ImplementationType == typeof(ClientSyncRuntime) ||
                                         descriptor.ImplementationFactory?.Method == ((Func<IServiceProvider, object>)ResolveHostedRuntime).Method)))
        {
            // The factory returns the existing singleton, so the hosted service and
            // IClientSyncRuntime are the same object. A type registration would instead create a
            // second runtime.
            services.AddSingleton(typeof(IHostedService), ResolveHostedRuntime);
        }
        return services;
    }

    private static object ResolveHostedRuntime(IServiceProvider provider) =>
        provider.GetRequiredService<ClientSyncRuntime>();
    /// <summary>
    /// Starts the registered hosted services (the sync runtime among them) as a host does; a plain
    /// ServiceProvider, as the desktop window builds, starts none by itself.
    /// </summary>
    public static async Task StartHostedServicesAsync(this IServiceProvider provider, CancellationToken cancellationToken = default)
    {
        // Services start one after another in registration order, each awaited before the next. An
        // exception from one leaves the later ones unstarted.
        foreach (var hostedService in provider.GetServices<IHostedService>())
            await hostedService.StartAsync(cancellationToken);
    }
}
