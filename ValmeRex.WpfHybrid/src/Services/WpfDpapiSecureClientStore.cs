using System.IO;
using System.Security.Cryptography;
using System.Text;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Keeps each secret in its own file under the app data folder, encrypted with Windows DPAPI for
/// the signed-in Windows user. The file name is the SHA-256 of the key, and the DPAPI entropy is
/// derived from the key too, so a file copied under another key's name does not decrypt.
/// </summary>
public sealed class WpfDpapiSecureClientStore : ISecureClientStore
{
    private readonly string _directory = Path.Combine(App.DataDirectory, "secure");

    /// <summary>
    /// One writer at a time, so a read never sees a half-replaced file.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task<string?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var path = PathFor(key);
            if (!File.Exists(path))
            {
                return null;
            }

            var protectedBytes = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
            var plain = ProtectedData.Unprotect(protectedBytes, Entropy(key), DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SetAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        ArgumentNullException.ThrowIfNull(value);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(_directory);
            var path = PathFor(key);
            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), Entropy(key), DataProtectionScope.CurrentUser);
            // Written beside the target and moved over it, so a crash leaves the old value or the
            // new one, never a partial file.
            var temporaryPath = path + ".tmp";
            await File.WriteAllBytesAsync(temporaryPath, protectedBytes, cancellationToken).ConfigureAwait(false);
            File.Move(temporaryPath, path, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var path = PathFor(key);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    private string PathFor(string key) =>
        Path.Combine(_directory, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".bin");

    private static byte[] Entropy(string key) => Encoding.UTF8.GetBytes("ValmeRex.WpfHybrid|" + key);
}
