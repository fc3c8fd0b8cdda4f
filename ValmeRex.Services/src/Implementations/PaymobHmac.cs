using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Verifies the HMAC Paymob signs a <i>Transaction Processed Callback</i> with, using
/// the secret from the merchant portal.
/// </summary>
/// <remarks>
/// The message is the values of a fixed list of fields of the transaction object,
/// concatenated in order with no separator, hashed with HMAC-SHA512 keyed by the secret
/// and written as lower-case hex. Absent or null fields contribute an empty string,
/// booleans their lower-case name, whole numbers a bare integer and any other number
/// its raw JSON text.
/// </remarks>
public static class PaymobHmac
{
    /// <summary>The twenty fields, in the order they are hashed.</summary>
    private static readonly string[] TransactionFields =
    [
        "amount_cents",
        "created_at",
        "currency",
        "error_occured",
        "has_parent_transaction",
        "id",
        "integration_id",
        "is_3d_secure",
        "is_auth",
        "is_capture",
        "is_refunded",
        "is_standalone_payment",
        "is_voided",
        "order.id",
        "owner",
        "pending",
        "source_data.pan",
        "source_data.sub_type",
        "source_data.type",
        "success",
    ];

    /// <summary>
    /// The lower-case hex HMAC-SHA512 Paymob computes for <paramref name="transaction"/>.
    /// </summary>
    public static string ComputeTransaction(JsonElement transaction, string secret)
    {
        // Field order is part of the signature; reordering the list changes every hash.
        var message = new StringBuilder();
        foreach (var path in TransactionFields)
        {
            message.Append(Value(transaction, path));
        }

        // Lower-case hex, so it compares byte for byte with the received value, which is also
        // lower-cased.
        return Convert.ToHexString(HMACSHA512.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(message.ToString())))
            .ToLowerInvariant();
    }

    /// <summary>
    /// Whether the <paramref name="hmac"/> Paymob sent matches this transaction. Compared
    /// in constant time; the received value's case and surrounding whitespace are ignored.
    /// </summary>
    public static bool IsValidTransaction(JsonElement transaction, string hmac, string secret)
    {
        // A blank hmac or blank secret never validates.
        if (string.IsNullOrWhiteSpace(hmac) || string.IsNullOrWhiteSpace(secret))
        {
            return false;
        }

        // FixedTimeEquals returns false when the lengths differ, so a truncated hmac fails.
        var expected = Encoding.ASCII.GetBytes(ComputeTransaction(transaction, secret));
        var received = Encoding.ASCII.GetBytes(hmac.Trim().ToLowerInvariant());
        return CryptographicOperations.FixedTimeEquals(expected, received);
    }

    /// <summary>
    /// The value at a dotted path: a missing or null field is the empty string, and a
    /// boolean is its lower-case name.
    /// </summary>
    private static string Value(JsonElement element, string path)
    {
        foreach (var part in path.Split('.'))
        {
            // Stepping through a non-object or a missing part makes the whole path contribute an
            // empty string.
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(part, out element))
            {
                return string.Empty;
            }
        }

        return element.ValueKind switch
        {
            JsonValueKind.Undefined or JsonValueKind.Null => string.Empty,
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            JsonValueKind.String => element.GetString() ?? string.Empty,
            JsonValueKind.Number => element.TryGetInt64(out var whole)
                ? whole.ToString(CultureInfo.InvariantCulture)
                : element.GetRawText(),
            _ => element.GetRawText(),
        };
    }
}
