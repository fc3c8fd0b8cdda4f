using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using ValmeRex.Services.Implementations;

namespace ValmeRex.Services;

/// <summary>
/// Generation of the clinic-invitation join links.
///
/// A token is a 256-bit URL-safe secret embedded in the link. It is handed back in the create
/// response and never stored — the clinic carries it from there, by whatsapp-compose, email or
/// any other channel, so those flows need nothing of their own. What the server keeps is the
/// token's hash: resolution re-derives the hash from what is presented and looks up
/// that, which keeps a database read from yielding usable join links.
/// </summary>
public static class TenantInvitationLinks
{
    /// <summary>Route prefix the target node serves — see <see cref="JoinPath"/>.</summary>
    public const string JoinPathPrefix = "/join/";

    private const int TokenBytes = 32;
    /// <summary>
    /// 32 bytes encode to 44 base64 characters with one '=' pad. Trimming the pad leaves 43, which
    /// IsWellFormed requires.
    /// </summary>
    private const int TokenLength = 43; // 32 bytes, base64url, unpadded

    /// <summary>A fresh token. Drawn from the CSPRNG; URL-safe with no percent-encoding needed.</summary>
    public static string CreateToken() =>
        Convert.ToBase64String(RandomNumberGenerator.GetBytes(TokenBytes))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');

    /// <summary>
    /// The stored form of a token — deterministic, so it works as a lookup key.
    /// </summary>
    /// <param name="token">The raw token; expected to have passed <see cref="IsWellFormed"/>.</param>
    public static string HashToken(string token) => ClientSessionSecurity.HashSecret(token);

    /// <summary>The join route for a token, as the target node serves it.</summary>
    public static string JoinPath(string token) => JoinPathPrefix + token;

    /// <summary>
    /// The full join link a clinic opens, for channels — email — that need one. Built from the
    /// base URL's scheme and authority like other outbound URLs; falls back to the relative path
    /// when no base URL is configured.
    /// </summary>
    public static string JoinUrl(string? publicBaseUrl, string token) =>
        PublicUrl(publicBaseUrl, JoinPath(token));

    /// <summary>
    /// Absolute joined from a base URL and a path — scheme and authority from the base, path
    /// from here. Returns the path alone when the base URL is absent or relative.
    /// </summary>
    public static string PublicUrl(string? publicBaseUrl, string path)
    {
        // Only an absolute http or https base counts. Null, blank, relative or other-scheme values
        // all fall through to the bare path.
        if (Uri.TryCreate(publicBaseUrl?.Trim(), UriKind.Absolute, out var baseUri)
            && baseUri.Scheme is "https" or "http")
        {
            return baseUri.GetLeftPart(UriPartial.Authority)
                   + baseUri.AbsolutePath.TrimEnd('/') + path;
        }

        return path;
    }

    /// <summary>Shape check only — length and the base64url alphabet, per the route constraint.</summary>
    public static bool IsWellFormed([NotNullWhen(true)] string? token) =>
        token is not null
        && token.Length == TokenLength
        && token.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');

    /// <summary>
    /// Extracts a token from what a clinic pasted in — the bare token, the join path, or a
    /// full link. Shape check only; the caller hashes the result and looks it up.
    /// </summary>
    public static bool TryParseToken(string? input, [NotNullWhen(true)] out string? token)
    {
        token = null;
        var trimmed = input?.Trim();
        if (string.IsNullOrEmpty(trimmed))
            return false;

        // The path and anything after it are presentation, not token — a ?ref= query or a
        // fragment can join a pasted full link to the token itself, which the alphabet check
        // would otherwise fail opaquely. The prefix is located rather than assumed, so a
        // full link or path pasted as-is needs no trimming beforehand.
        var pathStart = trimmed.LastIndexOf(JoinPathPrefix, StringComparison.OrdinalIgnoreCase);
        // LastIndexOf picks the final /join/, so a base URL whose own path contains /join/ still
        // yields the token segment.
        if (pathStart >= 0)
            trimmed = trimmed[(pathStart + JoinPathPrefix.Length)..];

        // Cut at the first query, fragment or further path segment, e.g. abc?ref=x becomes abc.
        var stop = trimmed.IndexOfAny(['?', '#', '/']);
        if (stop >= 0)
            trimmed = trimmed[..stop];

        // A bare /join/ leaves an empty string here and is rejected by the length check.
        if (!IsWellFormed(trimmed))
            return false;

        token = trimmed;
        return true;
    }
}
