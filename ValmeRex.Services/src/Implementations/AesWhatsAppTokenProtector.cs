using System.Security.Cryptography;
using System.Text;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Each clinic's WhatsApp access token is the key to that clinic's phone number, so it is
/// encrypted before it is saved. AES-GCM is authenticated: a value that was tampered with
/// fails to decrypt instead of handing back garbage to call Meta with.
///
/// The server's key lives in configuration (WhatsApp:TokenEncryptionKey, a base64
/// AES-256 key), never in the database and never in frontend code. Losing the key means
/// the stored tokens cannot be decrypted, which is why rotating it would force every
/// clinic to reconnect.
/// </summary>
public sealed class AesWhatsAppTokenProtector : IWhatsAppTokenProtector
{
    // Marks the stored format, so a future change of algorithm can still tell the
    // flavours apart when old rows are read.
    private const string Prefix = "v1:";

    // 12 bytes is the standard nonce size for GCM; the 16-byte tag is its recommended one.
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private readonly byte[]? _key;

    public AesWhatsAppTokenProtector(IOptions<WhatsAppOptions> options)
    {
        _key = ReadKey(options.Value.TokenEncryptionKey);
    }

    /// <summary>
    /// False when no usable key was read, or when the platform has no AES-GCM support. Both methods
    /// check it before touching _key.
    /// </summary>
    public bool IsConfigured => _key is not null && AesGcm.IsSupported;

    public string Protect(string token)
    {
        if (!IsConfigured)
        {
            // Saving a token that will never be readable back would silently break the
            // clinic's WhatsApp line; it is better to refuse at the moment of saving.
            throw new InvalidOperationException("WhatsApp token encryption is not configured on the server.");
        }

        var plaintext = Encoding.UTF8.GetBytes(token);
        // Stored blob layout is nonce (12) | tag (16) | ciphertext, and the ciphertext is as long
        // as the UTF-8 plaintext. A 20-byte token gives a 48-byte blob, which is 64 base64
        // characters after "v1:".
        var blob = new byte[NonceSize + TagSize + plaintext.Length];

        var nonce = blob.AsSpan(0, NonceSize);
        // A fresh random nonce on every call means the same token never encrypts to the same
        // string twice. GCM must never reuse a nonce under one key.
        RandomNumberGenerator.Fill(nonce);

        using var aesGcm = new AesGcm(_key!, TagSize);
        aesGcm.Encrypt(nonce, plaintext, blob.AsSpan(NonceSize + TagSize), blob.AsSpan(NonceSize, TagSize));

        return Prefix + Convert.ToBase64String(blob);
    }

    public string? Unprotect(string protectedToken)
    {
        // Unlike Protect, reading never throws for a missing key or an unknown format. It reports
        // "no token" as null.
        if (!IsConfigured || !protectedToken.StartsWith(Prefix, StringComparison.Ordinal))
        {
            return null;
        }

        try
        {
            var blob = Convert.FromBase64String(protectedToken[Prefix.Length..]);
            // Anything under 28 bytes cannot hold a nonce and tag. Exactly 28 bytes decrypts to an
            // empty string.
            if (blob.Length < NonceSize + TagSize)
            {
                return null;
            }

            var plaintext = new byte[blob.Length - NonceSize - TagSize];
            using var aesGcm = new AesGcm(_key!, TagSize);
            aesGcm.Decrypt(
                blob.AsSpan(0, NonceSize),
                blob.AsSpan(NonceSize + TagSize),
                blob.AsSpan(NonceSize, TagSize),
                plaintext);

            return Encoding.UTF8.GetString(plaintext);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException)
        {
            // A token sealed with a key that has since been rotated, or a corrupted value.
            // The caller treats this the same as "no token".
            return null;
        }
    }

    private static byte[]? ReadKey(string? configured)
    {
        if (string.IsNullOrWhiteSpace(configured))
        {
            return null;
        }

        try
        {
            var key = Convert.FromBase64String(configured.Trim());
            // Accepts 128-, 192- or 256-bit keys. Any other length, or bad base64, leaves the
            // protector unconfigured instead of failing at startup.
            return key.Length is 16 or 24 or 32 ? key : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
