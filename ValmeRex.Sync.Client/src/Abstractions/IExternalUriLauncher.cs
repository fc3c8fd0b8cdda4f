/*
 * Splits opening a URI outside the app from a browser sign-in that yields string key-value pairs.
 */
namespace ValmeRex.Sync.Client.Abstractions;

public interface IExternalUriLauncher
{
    Task OpenAsync(Uri uri, CancellationToken cancellationToken = default);
}

public interface IExternalBrowserSignIn
{
    /// <summary>
    /// startUri maps a Uri to a Uri, so the caller builds the start address from one the
    /// implementation supplies.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> AuthenticateAsync(
        Func<Uri, Uri> startUri,
        CancellationToken cancellationToken = default);
}
