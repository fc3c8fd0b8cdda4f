/*
 * Serves the desktop's server profiles by wrapping a SecureServerProfileStore that the constructor
 * builds once from three inputs: the secure store, the configuration section and the sync options.
 * The constructor turns that section into zero or one bootstrap profile and passes it, with the
 * AllowInsecureLoopback flag, to the inner store. Every IServerProfileStore member and Dispose
 * then forward unchanged to that single inner instance, so all reads, writes and active-profile
 * changes share its state.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using ValmeRex.Sync.Client;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Session;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// The desktop's server profiles: <see cref="SecureServerProfileStore"/> over the DPAPI store,
/// seeded on first run with the profile in the "ServerProfile" configuration section
/// (Id, BaseUrl, optional WebBaseUrl). Without a BaseUrl nothing is seeded.
/// </summary>
public sealed class WpfServerProfileStore : IServerProfileStore, IDisposable
{
    public const string SectionName = "ServerProfile";

    private readonly SecureServerProfileStore _inner;

    public WpfServerProfileStore(
        ISecureClientStore secureStore,
        IConfiguration configuration,
        IOptions<ClientSyncOptions> options)
    {
        var section = configuration.GetSection(SectionName);
        var baseUrl = section["BaseUrl"];
        var webBaseUrl = section["WebBaseUrl"];
        // Only a missing Id key falls back to "default". A whitespace-only WebBaseUrl counts as
        // absent and gives a null web address. Both addresses are parsed as absolute URIs, so a
        // relative or malformed BaseUrl or WebBaseUrl throws UriFormatException and the store is
        // never built.
        ServerProfile[] bootstrapProfiles = string.IsNullOrWhiteSpace(baseUrl)
            ? []
            : [new ServerProfile(
                section["Id"] ?? "default",
                new Uri(baseUrl, UriKind.Absolute),
                string.IsNullOrWhiteSpace(webBaseUrl) ? null : new Uri(webBaseUrl, UriKind.Absolute))];
        // The options value is read only here. Any later change to AllowInsecureLoopback does not
        // reach this inner store.
        _inner = new SecureServerProfileStore(
            secureStore,
            bootstrapProfiles,
            allowInsecureLoopback: options.Value.AllowInsecureLoopback);
    }

    public Task<ServerProfile?> GetActiveAsync(CancellationToken cancellationToken = default)
        => _inner.GetActiveAsync(cancellationToken);

    public Task<IReadOnlyList<ServerProfile>> GetProfilesAsync(CancellationToken cancellationToken = default)
        => _inner.GetProfilesAsync(cancellationToken);

    public Task UpsertAsync(ServerProfile profile, bool makeActive = false, CancellationToken cancellationToken = default)
        => _inner.UpsertAsync(profile, makeActive, cancellationToken);

    public Task SetActiveAsync(string profileId, CancellationToken cancellationToken = default)
        => _inner.SetActiveAsync(profileId, cancellationToken);

    public Task<bool> RemoveAsync(string profileId, CancellationToken cancellationToken = default)
        => _inner.RemoveAsync(profileId, cancellationToken);

    /// <summary>
    /// This wrapper owns the inner store it created, so disposing the wrapper disposes it.
    /// </summary>
    public void Dispose() => _inner.Dispose();
}
