// Shared helpers of the stand-in server (ids, times, JSON replies). Stands in for nothing itself.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ValmeRex.OutsideServices;

internal static class StandInJson
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>A vendor-style id: the prefix and <paramref name="length"/> random letters/digits.</summary>
    public static string NewId(string prefix, int length = 24)
        => prefix + RandomNumberGenerator.GetString(Alphabet, length);

    /// <summary>A random id of ASCII digits only (Meta and Paymob number their objects).</summary>
    public static string NewNumericId(int length = 15)
        => RandomNumberGenerator.GetString("123456789", 1) + RandomNumberGenerator.GetString("0123456789", length - 1);

    public static long Unix(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();

    public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public static IResult Json(JsonNode body, int status = StatusCodes.Status200OK)
        => Results.Text(body.ToJsonString(), "application/json", statusCode: status);

    /// <summary>The stand-in's own address as the caller reached it.</summary>
    public static string SelfBase(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    public static string Html(string text) => System.Net.WebUtility.HtmlEncode(text);
}
