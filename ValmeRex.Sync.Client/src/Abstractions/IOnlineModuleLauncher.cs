using System;

namespace ValmeRex.Sync.Client.Abstractions;

/// <summary>
/// The two default members throw NotSupportedException from the call itself rather than returning a
/// faulted task. Callers must therefore catch around the call, not only around the await.
/// </summary>
public interface IOnlineModuleLauncher
{
    /// <summary>
    /// Opens the already-authenticated web module selected from the connected workspace.
    /// </summary>
    Task LaunchAsync(string localReturnPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Opens the web account selector in sign-in or account-switching mode.
    /// The default implementation reports that this host does not support it.
    /// </summary>
    Task LaunchAccountAsync(bool signIn, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("Web account setup is unavailable in this host.");

    /// <summary>
    /// Opens a web page given by a path local to the saved server profile.
    /// The default implementation reports that this host does not support it.
    /// </summary>
    Task LaunchWebPageAsync(string localPath, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("The website is unavailable in this host.");
}
