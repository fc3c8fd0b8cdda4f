using System.Net.Http.Json;
using System.Text.Json;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Reads an update manifest such as this one, once, and offers the newer APK it points to:
///
///   { "version": "2.22.25036.2",
///     "page":    "./download/",
///     "apks":    { "tv":  { "url": "./ValmeRex-2.22.25036-TV.apk",     "sizeMb": 40 },
///                  "web": { "url": "./ValmeRex-2.22.25036-WebMix.apk", "sizeMb": 43 } } }
///
/// The manifest names one package per platform and <see cref="_packageKey"/> says which to read.
/// A package this build does not know is ignored. A manifest that names no package for this
/// build, or one whose link is unusable, offers the download page instead.
/// </summary>
public sealed class ManifestAppUpdateChecker : IAppUpdateChecker
{
    private readonly HttpClient _http;
    private readonly Uri _manifestUri;
    private readonly string _packageKey;
    private readonly IExternalUriLauncher _launcher;

    public ManifestAppUpdateChecker(HttpClient http, Uri manifestUri, string currentVersion,
                                    string packageKey, IExternalUriLauncher launcher)
    {
        _http = http;
        _manifestUri = manifestUri;
        _packageKey = packageKey;
        _launcher = launcher;
        CurrentVersion = currentVersion;
    }

    public bool IsSupported => true;

    public string CurrentVersion { get; }

    public async Task<AppUpdate?> CheckAsync(CancellationToken cancellationToken = default)
    {
        using var resp = await _http.GetAsync(_manifestUri, cancellationToken).ConfigureAwait(false);
        // A failed fetch throws rather than returning null, so null only ever means no newer
        // version.
        resp.EnsureSuccessStatusCode();

        await using var stream = await resp.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var doc = await JsonDocument.ParseAsync(stream, default, cancellationToken).ConfigureAwait(false);
        var root = doc.RootElement;

        string? manifestVersion = root.TryGetProperty("version", out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;

        // A manifest without a usable version throws instead of offering an update of unknown
        // version.
        var available = ParseVersion(manifestVersion)
            ?? throw new InvalidDataException($"The update manifest at {_manifestUri} has no valid version.");
        // An unparsable or empty current version gives null, so any valid manifest version is
        // offered as newer.
        var current = ParseVersion(CurrentVersion);

        if (current is not null && available <= current)
            return null;

        double? sizeMb = null;
        // Without a "page" link the manifest's own folder is offered, e.g.
        // ".../updates/manifest.json" gives ".../updates/".
        Uri? downloadUri = ReadUri(root, "page") ?? new Uri(_manifestUri, "./");

        if (_packageKey is not null
            && root.TryGetProperty("apks", out var apks) && apks.ValueKind == JsonValueKind.Object
            && apks.TryGetProperty(_packageKey, out var package))
        {
            // A package whose url is unusable keeps the page link, and its size is then not read
            // either.
            if (ReadUri(package, "url") is Uri apk)
            {
                downloadUri = apk;
                if (package.TryGetProperty("sizeMb", out var size) && size.ValueKind == JsonValueKind.Number)
                    sizeMb = size.GetDouble();
            }
        }

        // The version is non-null here, since a null would have made ParseVersion fail and thrown
        // above.
        return new AppUpdate(manifestVersion!, downloadUri, sizeMb);
    }

    /// <summary>
    /// Reads a link from the manifest; a relative link is resolved against the manifest's own address.
    /// </summary>
    private Uri? ReadUri(JsonElement element, string property)
    {
        // An absolute value replaces the manifest address; only a relative one is resolved against
        // it.
        if (!element.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.String
            || !Uri.TryCreate(_manifestUri, value.GetString(), out var uri))
            return null;

        // Only https is accepted, or the scheme the manifest itself was fetched over.
        return uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == _manifestUri.Scheme ? uri : null;
    }

    /// <summary>
    /// Versions are written as "2.22.25036.2". A single number gets ".0" appended, missing build and
    /// revision components become zero, and anything unparsable is treated as no version at all.
    /// </summary>
    private static Version? ParseVersion(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        // Version.TryParse rejects a lone number, so "3" is read as "3.0".
        if (!text.Contains('.'))
            text += ".0";

        return Version.TryParse(text, out var version)
            ? new Version(version.Major, version.Minor,
                          Math.Max(version.Build, 0), Math.Max(version.Revision, 0))
            : null;
    }

    public Task OpenDownloadAsync(AppUpdate update, CancellationToken cancellationToken = default) =>
        _launcher.OpenAsync(update.DownloadUri, cancellationToken);
}
