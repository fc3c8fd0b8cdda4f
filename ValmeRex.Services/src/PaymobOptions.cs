/*
 * Holds Paymob keys, integration IDs and base URL, derives the parsed ID list and reports whether
 * every required value is set.
 */
namespace ValmeRex.Services;

public class PaymobOptions
{
    public string SecretKey { get; set; } = string.Empty;
    public string PublicKey { get; set; } = string.Empty;
    public string HmacSecret { get; set; } = string.Empty;
    public string IntegrationIds { get; set; } = string.Empty;
    public string ApiBaseUrl { get; set; } = "https://accept.paymob.com";

    /// <summary>
    /// Recomputed on each read. Entries that are non-numeric or not positive are dropped, so "12,
    /// abc;0 34" yields [12, 34].
    /// </summary>
    public IReadOnlyList<int> IntegrationIdList =>
        IntegrationIds
            .Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(id => int.TryParse(id, out var parsed) ? parsed : 0)
            .Where(id => id > 0)
            .ToList();

    /// <summary>
    /// Needs all three secrets non-blank and at least one valid integration ID.
    /// </summary>
    public bool IsConfigured => !string.IsNullOrWhiteSpace(SecretKey)
        && !string.IsNullOrWhiteSpace(PublicKey)
        && !string.IsNullOrWhiteSpace(HmacSecret)
        && IntegrationIdList.Count > 0;
}
