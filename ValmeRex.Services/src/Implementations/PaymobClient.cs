/*
 * Builds a Paymob checkout intention and turns Paymob's reply into a hosted checkout address.
 * CreateIntentionAsync copies a PaymobIntention into the private request classes, whose attributes
 * give the snake_case JSON body. It posts that body with the secret key in the authorization
 * header and reads client_secret from the reply. The reference goes out twice, as
 * special_reference and in extras under PaymobBillingService.ReferenceExtraKey; the extras copy is
 * what FindReference falls back to when the callback lacks a merchant order id. A refused request
 * or a reply without a client secret throws InvalidOperationException, and StartCheckoutAsync's
 * catch turns it into a failed result.
 */
using System.Text.Json.Serialization;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Paymob Unified Checkout over <c>/v1/intention</c> and the hosted checkout it returns.
/// </summary>
/// <remarks>
/// The hosted page is built from the public key and the intention's client secret:
/// <c>{Base}/unifiedcheckout/?publicKey={pk}&amp;clientSecret={secret}</c>.
/// </remarks>
public sealed class PaymobClient : IPaymobClient
{
    /// <summary>How long an unused intention stays payable: one day.</summary>
    private const int ExpirationSeconds = 86_400;

    private readonly HttpClient _http;
    private readonly PaymobOptions _options;

    public PaymobClient(HttpClient http, IOptions<PaymobOptions> options)
    {
        _http = http;
        _options = options.Value;
    }

    /// <summary>
    /// Creates an intention for the amount and, in <see cref="PaymobIntention.Reference"/>, the
    /// invoice the payment will settle, and returns the hosted checkout address.
    /// </summary>
    public async Task<PaymobIntentionResult> CreateIntentionAsync(PaymobIntention intention, CancellationToken cancellationToken = default)
    {
        // Trimmed once so that a configured base ending in a slash gives neither the API path nor
        // the checkout address a double slash.
        var baseUrl = _options.ApiBaseUrl.TrimEnd('/');

        // AmountCents is already in piastres, from MinorUnits. The single item carries the whole
        // amount with quantity 1, so the item total always equals the intention's amount.
        var body = new IntentionRequest
        {
            Amount = intention.AmountCents,
            Currency = intention.Currency,
            PaymentMethods = _options.IntegrationIdList.ToList(),
            Items =
            [
                new IntentionItem
                {
                    // Cuts at 50 UTF-16 characters. A name shorter than that passes through
                    // unchanged.
                    Name = Truncate(intention.ItemName, 50),
                    Amount = intention.AmountCents,
                    Quantity = 1,
                },
            ],
            BillingData = new BillingData
            {
                FirstName = intention.FirstName,
                LastName = intention.LastName,
                Email = intention.Email,
                PhoneNumber = intention.Phone,
            },

            SpecialReference = intention.Reference,

            Extras = new Dictionary<string, string>
            {
                [PaymobBillingService.ReferenceExtraKey] = intention.Reference,
            },

            NotificationUrl = intention.NotificationUrl,
            RedirectionUrl = intention.RedirectionUrl,
            Expiration = ExpirationSeconds,
        };

        // The trailing slash after "intention" is part of the path that is sent.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/v1/intention/")
        {
            Content = System.Net.Http.Json.JsonContent.Create(body),
        };
        // Produces the header value "Token" followed by the secret key.
        request.Headers.Authorization =
            new System.Net.Http.Headers.AuthenticationHeaderValue("Token", _options.SecretKey);

        using var response = await _http.SendAsync(request, cancellationToken);
        // The body is read before the status check so that a refusal's message can quote up to 300
        // characters of Paymob's reply.
        var content = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(
                $"Paymob refused the payment ({(int)response.StatusCode}): {Truncate(content, 300)}");
        }

        using var document = System.Text.Json.JsonDocument.Parse(content);
        var root = document.RootElement;

        // A missing or blank client_secret throws, because without it there is no checkout page to
        // send the clinic to.
        var clientSecret = root.TryGetProperty("client_secret", out var secret) ? secret.GetString() : null;
        if (string.IsNullOrWhiteSpace(clientSecret))
        {
            throw new InvalidOperationException("Paymob did not return a checkout session.");
        }

        // Both values are escaped because they travel as query parameters. The public key is
        // paired with the intention's one-time secret.
        var checkout = $"{baseUrl}/unifiedcheckout/?publicKey={Uri.EscapeDataString(_options.PublicKey)}&clientSecret={Uri.EscapeDataString(clientSecret)}";

        // ToString accepts an id sent as either a number or a string. A missing id gives an empty
        // string instead of throwing.
        var id = root.TryGetProperty("id", out var intentionId) ? intentionId.ToString() : string.Empty;
        return new PaymobIntentionResult(id, checkout);
    }

    private static string Truncate(string value, int length)
        => value.Length <= length ? value : value[..length];

    /// <summary>
    /// Only the fields set here are sent. Expiration is in seconds.
    /// </summary>
    private sealed class IntentionRequest
    {
        [JsonPropertyName("amount")] public long Amount { get; init; }
        [JsonPropertyName("expiration")] public int Expiration { get; init; }
        /// <summary>
        /// The EGP default only applies when nothing is set; CreateIntentionAsync always sets
        /// Currency from the intention.
        /// </summary>
        [JsonPropertyName("currency")] public string Currency { get; init; } = "EGP";
        [JsonPropertyName("payment_methods")] public List<int> PaymentMethods { get; init; } = [];
        [JsonPropertyName("items")] public List<IntentionItem> Items { get; init; } = [];
        [JsonPropertyName("billing_data")] public BillingData BillingData { get; init; } = new();
        [JsonPropertyName("special_reference")] public string SpecialReference { get; init; } = string.Empty;
        [JsonPropertyName("extras")] public Dictionary<string, string> Extras { get; init; } = [];
        [JsonPropertyName("notification_url")] public string NotificationUrl { get; init; } = string.Empty;
        [JsonPropertyName("redirection_url")] public string RedirectionUrl { get; init; } = string.Empty;
    }

    private sealed class IntentionItem
    {
        [JsonPropertyName("amount")] public long Amount { get; init; }
        [JsonPropertyName("quantity")] public int Quantity { get; init; }
        [JsonPropertyName("name")] public string Name { get; init; } = string.Empty;
    }

    /// <summary>
    /// Paymob's billing data; the fields ValmeRex has nothing for go out as "NA", and the
    /// country as "EG".
    /// </summary>
    private sealed class BillingData
    {
        [JsonPropertyName("first_name")] public string FirstName { get; init; } = string.Empty;
        [JsonPropertyName("last_name")] public string LastName { get; init; } = string.Empty;
        [JsonPropertyName("email")] public string Email { get; init; } = string.Empty;
        [JsonPropertyName("phone_number")] public string PhoneNumber { get; init; } = string.Empty;
        /// <summary>
        /// These address fields have no source in ValmeRex, so fixed placeholders always fill them.
        /// </summary>
        [JsonPropertyName("apartment")] public string Apartment { get; init; } = "NA";
        [JsonPropertyName("floor")] public string Floor { get; init; } = "NA";
        [JsonPropertyName("street")] public string Street { get; init; } = "NA";
        [JsonPropertyName("building")] public string Building { get; init; } = "NA";
        [JsonPropertyName("city")] public string City { get; init; } = "NA";
        [JsonPropertyName("state")] public string State { get; init; } = "NA";
        [JsonPropertyName("country")] public string Country { get; init; } = "EG";
    }
}
