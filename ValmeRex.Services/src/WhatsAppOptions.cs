namespace ValmeRex.Services;

public class WhatsAppOptions
{
    public const string SectionName = "WhatsApp";

    // Defaults are Middle East countries plus North Africa.
    public static readonly IReadOnlyList<string> DefaultAllowedCountries =
        ["EG", "SA", "AE", "KW", "QA", "BH", "OM", "JO", "IQ", "LB", "PS", "LY", "TN", "DZ", "MA"];

    // Always removed from the allow-list; a configured allow-list cannot override these.
    public static readonly IReadOnlyList<string> BlockedCountries = ["US", "FR"];

    /// <summary>
    /// Fallback rates keyed "COUNTRY:category", matched case-insensitively. Only EG has entries, so
    /// other countries get null unless Rates configures them.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, decimal> DefaultRates = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
    {
        ["EG:marketing"] = 0.0644m,
        ["EG:utility"] = 0.0036m,
        ["EG:authentication"] = 0.0036m,
        ["EG:service"] = 0.0036m,
    };

    public string[]? AllowedCountries { get; set; }

    /// <summary>Allow-list resolved against the hardcoded blocks.</summary>
    public IReadOnlyList<string> EffectiveAllowedCountries
    {
        get
        {
            // A missing or empty configured list falls back to the defaults. A non-empty one
            // replaces them entirely rather than adding to them.
            var source = AllowedCountries is { Length: > 0 }
                ? AllowedCountries
                : DefaultAllowedCountries;
            // Codes are trimmed and upper-cased before the block check, so " us " is still
            // removed. The list is rebuilt on every read.
            return source
                .Select(code => code.Trim().ToUpperInvariant())
                .Where(code => !BlockedCountries.Contains(code))
                .ToList();
        }
    }

    /// <summary>
    /// Blank codes are never allowed. Case and surrounding spaces in the argument are ignored.
    /// </summary>
    public bool IsCountryAllowed(string countryCode) =>
        !string.IsNullOrWhiteSpace(countryCode) && EffectiveAllowedCountries.Contains(countryCode.Trim().ToUpperInvariant());

    public Dictionary<string, decimal> Rates { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>No exact match returns null — never a closest-guess rate.</summary>
    public decimal? RateFor(string countryCode, string category)
    {
        if (string.IsNullOrWhiteSpace(countryCode) || string.IsNullOrWhiteSpace(category))
        {
            return null;
        }

        // Produces a key such as "EG:marketing". A configured Rates entry wins over DefaultRates
        // for the same key.
        var key = $"{countryCode.Trim().ToUpperInvariant()}:{category.Trim().ToLowerInvariant()}";
        return Rates.TryGetValue(key, out var rate)
            ? rate
            : DefaultRates.TryGetValue(key, out var defaultRate)
                ? defaultRate
                : null;
    }

    public string AppId { get; set; } = string.Empty;
    public string AppSecret { get; set; } = string.Empty;

    /// <summary>Whether the platform-level Meta app secret needed to call the Cloud API is configured at all.</summary>
    public bool HasAppCredentials => !string.IsNullOrWhiteSpace(AppSecret);

    public string WebhookVerifyToken { get; set; } = string.Empty;
    public string EmbeddedSignupConfigId { get; set; } = string.Empty;

    /// <summary>
    /// Whether everything the Embedded Signup connect popup needs is configured: the app ID,
    /// the app secret and the Embedded Signup config ID.
    /// </summary>
    public bool SupportsEmbeddedSignup =>
        !string.IsNullOrWhiteSpace(AppId) &&
        !string.IsNullOrWhiteSpace(AppSecret) &&
        !string.IsNullOrWhiteSpace(EmbeddedSignupConfigId);

    /// <summary>
    /// Graph API version used when configuration sets none.
    /// </summary>
    public string GraphApiVersion { get; set; } = "v25.0";
    public string GraphApiBaseUrl { get; set; } = "https://graph.facebook.com";

    /// <summary>Key (base64) encrypting stored Meta tokens.</summary>
    public string TokenEncryptionKey { get; set; } = string.Empty;
}
