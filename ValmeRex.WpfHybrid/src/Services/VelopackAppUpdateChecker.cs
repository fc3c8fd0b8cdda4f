using Microsoft.Extensions.Configuration;
using ValmeRex.Shared.UI.Services;
using Velopack;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Checks the Velopack release feed named by "Updates:FeedUrl" and installs the newer release.
/// Supported only in an installed copy with a feed configured; a copy run from a build folder
/// cannot update itself.
/// </summary>
public sealed class VelopackAppUpdateChecker : IAppUpdateChecker
{
    public const string FeedUrlKey = "Updates:FeedUrl";

    private readonly UpdateManager? _manager;
    private readonly Uri? _feedUri;
    private UpdateInfo? _pending;

    public VelopackAppUpdateChecker(IConfiguration configuration)
    {
        var feedUrl = configuration[FeedUrlKey];
        if (!string.IsNullOrWhiteSpace(feedUrl))
        {
            // A trailing slash keeps the feed's last path segment when package names are resolved
            // against it.
            _feedUri = new Uri(feedUrl.EndsWith('/') ? feedUrl : feedUrl + "/", UriKind.Absolute);
            _manager = new UpdateManager(_feedUri.AbsoluteUri);
        }
    }

    public bool IsSupported => _manager?.IsInstalled == true;

    /// <summary>
    /// The installed release's version, or the assembly version when not installed.
    /// </summary>
    public string CurrentVersion =>
        _manager?.CurrentVersion?.ToString()
        ?? typeof(VelopackAppUpdateChecker).Assembly.GetName().Version?.ToString()
        ?? string.Empty;

    public async Task<AppUpdate?> CheckAsync(CancellationToken cancellationToken = default)
    {
        if (!IsSupported)
        {
            return null;
        }

        cancellationToken.ThrowIfCancellationRequested();
        var info = await _manager!.CheckForUpdatesAsync().ConfigureAwait(false);
        _pending = info;
        if (info is null)
        {
            return null;
        }

        var release = info.TargetFullRelease;
        return new AppUpdate(
            release.Version.ToString(),
            new Uri(_feedUri!, release.FileName),
            release.Size / (1024d * 1024d));
    }

    /// <summary>
    /// Downloads the release the last check found, then exits, applies it and restarts the app.
    /// </summary>
    public async Task OpenDownloadAsync(AppUpdate update, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(update);
        if (_manager is null || _pending is not { } pending ||
            !string.Equals(pending.TargetFullRelease.Version.ToString(), update.Version, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("Check for updates before installing one.");
        }

        await _manager.DownloadUpdatesAsync(pending, null, cancellationToken).ConfigureAwait(false);
        _manager.ApplyUpdatesAndRestart(pending.TargetFullRelease);
    }
}
