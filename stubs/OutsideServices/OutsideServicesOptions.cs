// Stand-in settings: where the stand-in posts its signed callbacks (the ValmeRex server) and the
// secrets it shares with that server. Stands in for the vendors' dashboards, where these are set.
namespace ValmeRex.OutsideServices;

/// <summary>
/// Settings of the stand-in (section "OutsideServices" when run as a program). A blank key means
/// "accept any"; a set key must match what the caller sends. Callbacks are signed with the secrets
/// given here, so they must equal the server's (a blank one signs with an empty key, which the
/// server refuses).
/// </summary>
public sealed class OutsideServicesOptions
{
    public const string SectionName = "OutsideServices";

    /// <summary>
    /// The Stripe API version events are rendered with: the version Stripe.net 53.1.0 pins
    /// (StripeConfiguration.ApiVersion of the restored assembly).
    /// </summary>
    public const string DefaultStripeApiVersion = "2026-10-28.endive";

    /// <summary>Base address of the ValmeRex server, e.g. http://localhost:5080.</summary>
    public string CallbackBaseUrl { get; set; } = string.Empty;

    public string StripeSecretKey { get; set; } = string.Empty;
    public string StripeWebhookSecret { get; set; } = string.Empty;
    public string StripeApiVersion { get; set; } = DefaultStripeApiVersion;

    public string PaymobSecretKey { get; set; } = string.Empty;
    public string PaymobPublicKey { get; set; } = string.Empty;
    public string PaymobHmacSecret { get; set; } = string.Empty;

    public string WhatsAppAppId { get; set; } = string.Empty;
    public string WhatsAppAppSecret { get; set; } = string.Empty;

    public string GoogleClientId { get; set; } = string.Empty;
    public string GoogleClientSecret { get; set; } = string.Empty;

    /// <summary>The redirect URI registered for the Google client (blank accepts any http(s) address).</summary>
    public string GoogleRedirectUri { get; set; } = string.Empty;

    /// <summary>
    /// The port of the SMTP sink that keeps the server's mails (listed on /mail); 0 starts none
    /// (the tests run their own sink).
    /// </summary>
    public int SmtpPort { get; set; }
}
