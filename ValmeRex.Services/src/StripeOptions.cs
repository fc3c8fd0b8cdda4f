/*
 * Holds the Stripe secret key and webhook secret, both empty by default.
 */
namespace ValmeRex.Services;

public class StripeOptions
{
    public string SecretKey { get; set; } = string.Empty;
    public string WebhookSecret { get; set; } = string.Empty;
}
