using System.Security.Cryptography;
using System.Text;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Deterministic team-chat ids. A direct conversation's key names its two users in a fixed order,
/// and its id and its participant rows' ids are derived from the key and the pair, so two devices
/// that start the same conversation offline produce the same records.
/// </summary>
internal static class ChatIds
{
    private const char Separator = ':';

    /// <summary>
    /// The directory key of the direct conversation between two users: both ids in the "D" form,
    /// the lower one first, so either user builds the same 73-character key.
    /// </summary>
    public static string DirectKey(Guid firstUserId, Guid secondUserId)
    {
        var a = firstUserId.ToString("D");
        var b = secondUserId.ToString("D");
        return string.CompareOrdinal(a, b) <= 0 ? a + Separator + b : b + Separator + a;
    }

    /// <summary>
    /// Reads a direct key back into its two user ids. Only a key in the exact form DirectKey
    /// builds, naming two different users, is accepted.
    /// </summary>
    public static bool TryParseDirectKey(string? directKey, out Guid first, out Guid second)
    {
        first = Guid.Empty;
        second = Guid.Empty;
        var parts = directKey?.Split(Separator);
        if (parts is not { Length: 2 }
            || !Guid.TryParseExact(parts[0], "D", out var a)
            || !Guid.TryParseExact(parts[1], "D", out var b)
            || a == b
            || DirectKey(a, b) != directKey)
            return false;

        first = a;
        second = b;
        return true;
    }

    /// <summary>The id of a clinic's direct conversation with this key.</summary>
    public static Guid DirectConversation(Guid tenantId, string? directKey)
    {
        ArgumentNullException.ThrowIfNull(directKey);
        return Derive("chat-direct" + Separator + tenantId.ToString("D") + Separator + directKey);
    }

    /// <summary>The id of one user's participant row in a conversation.</summary>
    public static Guid Participant(Guid conversationId, Guid userId) =>
        Derive("chat-participant" + Separator + conversationId.ToString("D") + Separator + userId.ToString("D"));

    /// <summary>
    /// A name-based id: the first 16 bytes of the SHA-256 of the name, with the version (5) and
    /// variant bits of RFC 4122 set.
    /// </summary>
    private static Guid Derive(string name)
    {
        Span<byte> hash = stackalloc byte[32];
        SHA256.HashData(Encoding.UTF8.GetBytes(name), hash);
        var bytes = hash[..16];
        bytes[6] = (byte)((bytes[6] & 0x0F) | 0x50);
        bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
        return new Guid(bytes, bigEndian: true);
    }
}
