using System.Security.Cryptography;
using System.Text;

namespace ValmeRex.Services;

/// <summary>
/// The app mints a verifier, sends only its challenge to <c>StartAsync</c>,
/// and presents the verifier at <c>ExchangeAsync</c>.
/// </summary>
public static class ExternalSignInPkce
{
    /// <summary>A fresh random verifier of 43 base64url characters.</summary>
    public static string CreateVerifier()
        => Base64Url(RandomNumberGenerator.GetBytes(32));

    /// <summary>The 43-character S256 form of a verifier.</summary>
    public static string ChallengeFor(string verifier)
        => Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

    /// <summary>43 unpadded base64url characters.</summary>
    public static bool IsChallenge(string? value)
        => value is { Length: 43 } && value.All(c =>
            char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_');

    /// <summary>
    /// Converts standard base64 to the URL-safe alphabet without padding. A 32-byte input, whether
    /// random or a SHA-256 digest, gives 44 characters with one '=', so 43 remain.
    /// </summary>
    private static string Base64Url(byte[] bytes)
        => Convert.ToBase64String(bytes)
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
