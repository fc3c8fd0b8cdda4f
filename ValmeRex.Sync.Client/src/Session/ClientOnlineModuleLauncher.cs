/*
 * Opens pages of the active server profile's Web site through the injected external URI launcher.
 * Both public paths check the local path first, then read the active profile from the profile
 * store and validate it against the loopback option. LaunchAsync first asks the session manager
 * for a Web handoff grant. It opens the grant's redemption URL only if that URL has the same
 * scheme, host and port as the profile's trusted Web base.
 */
namespace ValmeRex.Sync.Client.Session;

using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Extensions.Options;

public sealed class ClientOnlineModuleLauncher : IOnlineModuleLauncher
{
    private readonly IClientSessionManager _sessions;
    private readonly IServerProfileStore _profiles;
    private readonly IExternalUriLauncher _launcher;
    private readonly ClientSyncOptions _options;

    public ClientOnlineModuleLauncher(
        IClientSessionManager sessions,
        IServerProfileStore profiles,
        IExternalUriLauncher launcher,
        IOptions<ClientSyncOptions> options)
    {
        _sessions = sessions;
        _profiles = profiles;
        _launcher = launcher;
        _options = options.Value;
    }

    public async Task LaunchAsync(string localReturnPath, CancellationToken cancellationToken = default)
    {
        ClientSessionManager.ValidateLocalReturnPath(localReturnPath);
        // The grant is created before the profile is read, so a missing or invalid profile throws
        // after the handoff has already been requested.
        var grant = await _sessions.CreateWebHandoffAsync(localReturnPath, cancellationToken)
            .ConfigureAwait(false);
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("No server profile is selected.");
        profile.Validate(_options.AllowInsecureLoopback);

        var trustedOrigin = profile.TrustedWebBaseUri;
        // A URL that starts with "/" is resolved against the trusted base even though it can parse
        // as an absolute file URI on Unix-like platforms. Only a real absolute URL is used as
        // given, and the origin check below still applies to it.
        var redemptionUri = Uri.TryCreate(grant.RedemptionUrl, UriKind.Absolute, out var absolute)
                && !grant.RedemptionUrl.StartsWith("/", StringComparison.Ordinal)
            ? absolute
            : new Uri(trustedOrigin, grant.RedemptionUrl);
        if (!HasSameOrigin(trustedOrigin, redemptionUri))
        {
            throw new InvalidOperationException(
                "The Web handoff URL must remain on the selected profile's trusted Web origin.");
        }

        await _launcher.OpenAsync(redemptionUri, cancellationToken).ConfigureAwait(false);
    }

    public Task LaunchAccountAsync(bool signIn, CancellationToken cancellationToken = default)
    {
        // True opens "/login" and false opens "/register", both through the same validation and
        // resolution as any other page.
        return LaunchWebPageAsync(signIn ? "/login" : "/register", cancellationToken);
    }

    public async Task LaunchWebPageAsync(string localPath, CancellationToken cancellationToken = default)
    {
        ClientSessionManager.ValidateLocalReturnPath(localPath);
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("No server profile is selected.");
        profile.Validate(_options.AllowInsecureLoopback);
        // The leading slash is trimmed so the path resolves relative to the base URI's path.
        // Without the trim, "/login" would resolve from the host root and drop any path segment on
        // the trusted base.
        var targetUri = new Uri(profile.TrustedWebBaseUri, localPath.TrimStart('/'));
        await _launcher.OpenAsync(targetUri, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Uri.Port reports the scheme's default port when none is written, so an explicit ":443" and
    /// an omitted https port compare equal.
    /// </summary>
    private static bool HasSameOrigin(Uri expected, Uri actual)
    {
        return string.Equals(expected.Scheme, actual.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(expected.Host, actual.Host, StringComparison.OrdinalIgnoreCase)
            && expected.Port == actual.Port;
    }
}
