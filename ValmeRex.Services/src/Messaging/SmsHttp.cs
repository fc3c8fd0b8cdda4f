using System.Net.Http.Headers;
using System.Text.Json.Nodes;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// Small shared helpers of the HTTP gateways (Twilio / Infobip / generic).
/// </summary>
internal static class SmsHttp
{
    /// <summary>
    /// Longer text is cut to 300 characters plus an ellipsis.
    /// </summary>
    private const int MaxErrorLength = 300;

    /// <summary>Parses a provider response body into a <see cref="JsonNode"/>; null when it is not JSON.</summary>
    public static JsonNode? TryParse(string? text)
    {
        // A blank or malformed body gives null, so callers fall back to the raw text.
        if (string.IsNullOrWhiteSpace(text)) return null;
        try { return JsonNode.Parse(text); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>A short, log-safe description of a failed HTTP send.</summary>
    public static string Describe(HttpResponseMessage response, string? detail)
        => $"HTTP {(int)response.StatusCode}: {Shorten(detail)}";
    
    /// <summary>Trimmed, length-capped text for log rows and error messages.</summary>
    public static string Shorten(string? text)
    {
        // Null becomes an empty string.
        var trimmed = (text ?? string.Empty).Trim();
        return trimmed.Length <= MaxErrorLength ? trimmed : string.Concat(trimmed.AsSpan(0, MaxErrorLength), "…");
    }
}
