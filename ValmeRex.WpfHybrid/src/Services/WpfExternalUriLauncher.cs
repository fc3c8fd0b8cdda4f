using System.Diagnostics;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Opens an address in the user's default browser through the Windows shell.
/// </summary>
public sealed class WpfExternalUriLauncher : IExternalUriLauncher
{
    public Task OpenAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(uri);
        cancellationToken.ThrowIfCancellationRequested();
        // UseShellExecute hands the address to the registered handler instead of treating it as
        // a program to run.
        using var process = Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        return Task.CompletedTask;
    }
}
