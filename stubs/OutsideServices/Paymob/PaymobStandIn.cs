// Stands in for Paymob's Unified Checkout (https://accept.paymob.com) as 005's PaymobClient calls it:
// POST /v1/intention/ with "Authorization: Token <secret key>", answered with the intention's id and
// client_secret, and the hosted page /unifiedcheckout/?publicKey=…&clientSecret=… the payer is sent
// to. Nothing is ever paid by itself: an intention stays unpaid until a test call pays or declines it
// (POST /_test/paymob/intentions/{id}/pay[?success=false]; the hosted page only shows what is bought), which
// posts the transaction-processed callback, signed with HMAC-SHA512 over the fields 005's PaymobHmac
// reads, to the intention's notification_url (else {CallbackBaseUrl}/webhooks/paymob) with ?hmac=….
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static ValmeRex.OutsideServices.StandInJson;

namespace ValmeRex.OutsideServices.Paymob;

/// <summary>
/// Keeps intentions and transactions in memory, guarded by one lock, and answers Paymob's intention
/// API. A created intention is validated and stored, and the checkout page finds it by its client
/// secret. The pay and refund calls change the stored state under the lock, then post the signed
/// TRANSACTION callback outside the lock with a copy of the transaction.
/// </summary>
public sealed class PaymobStandIn
{
    /// <summary>The transaction fields Paymob signs, in signing order (as 005's PaymobHmac reads them).</summary>
    private static readonly string[] SignedFields =
    [
        "amount_cents", "created_at", "currency", "error_occured", "has_parent_transaction", "id",
        "integration_id", "is_3d_secure", "is_auth", "is_capture", "is_refunded", "is_standalone_payment",
        "is_voided", "order.id", "owner", "pending", "source_data.pan", "source_data.sub_type",
        "source_data.type", "success",
    ];

    private readonly OutsideServicesOptions _options;
    private readonly WebhookSender _sender;
    private readonly object _gate = new();
    private readonly Dictionary<string, JsonObject> _intentions = [];
    private readonly Dictionary<long, JsonObject> _transactions = [];
    private readonly long _merchantId = long.Parse(NewNumericId(6));

    public PaymobStandIn(OutsideServicesOptions options, WebhookSender sender)
    {
        _options = options;
        _sender = sender;
    }

    /// <summary>A stored intention by id (a copy), or null.</summary>
    public JsonObject? FindIntention(string id)
    {
        lock (_gate) return _intentions.TryGetValue(id, out var found) ? (JsonObject)found.DeepClone() : null;
    }

    public void Map(IEndpointRouteBuilder app)
    {
        app.MapPost("/v1/intention", CreateIntentionAsync);
        app.MapGet("/unifiedcheckout", CheckoutPage);

        var test = app.MapGroup("/_test/paymob");
        test.MapPost("/intentions/{id}/pay", PayAsync);
        test.MapPost("/transactions/{id:long}/refund", RefundAsync);
        test.MapGet("/intentions/{id}", (string id) => FindIntention(id) is { } found ? Json(found) : Results.NotFound());
    }

    private async Task<IResult> CreateIntentionAsync(HttpRequest request)
    {
        var auth = request.Headers.Authorization.ToString();
        var key = auth.StartsWith("Token ", StringComparison.OrdinalIgnoreCase) ? auth[6..].Trim() : string.Empty;
        // When PaymobSecretKey is empty, any non-empty token is accepted, whereas Paymob rejects a
        // secret key it did not issue.
        if (key.Length == 0 || (_options.PaymobSecretKey.Length > 0 && key != _options.PaymobSecretKey))
            return Json(new JsonObject { ["detail"] = "Invalid token." }, StatusCodes.Status401Unauthorized);

        JsonObject body;
        try
        {
            body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return Json(new JsonObject { ["detail"] = "JSON parse error." }, StatusCodes.Status400BadRequest);
        }

        var amount = Number(body["amount"]);
        var methods = (body["payment_methods"] as JsonArray ?? []).Select(m => Number(m)).ToList();
        var billing = body["billing_data"] as JsonObject;
        var items = body["items"] as JsonArray ?? [];
        var reference = (string?)body["special_reference"];
        var errors = new JsonObject();
        if (amount is not > 0)
            errors["amount"] = new JsonArray("A valid amount in cents is required.");
        if ((string?)body["currency"] is not { Length: 3 })
            errors["currency"] = new JsonArray("A valid currency is required.");
        if (methods.Count == 0 || methods.Any(m => m is not > 0))
            errors["payment_methods"] = new JsonArray("At least one integration id is required.");
        foreach (var field in new[] { "first_name", "last_name", "email", "phone_number" })
        {
            if ((string?)billing?[field] is not { Length: > 0 })
                errors[$"billing_data.{field}"] = new JsonArray("This field is required.");
        }
        if (items.Count > 0 && items.Sum(i => (Number(i?["amount"]) ?? 0) * (Number(i?["quantity"]) ?? 1)) != amount)
            errors["items"] = new JsonArray("The sum of the items' amounts must equal the intention amount.");
        if (errors.Count > 0)
            return Json(errors, StatusCodes.Status400BadRequest);

        lock (_gate)
        {
            if (!string.IsNullOrEmpty(reference) && _intentions.Values.Any(i => (string?)i["special_reference"] == reference))
                return Json(new JsonObject { ["special_reference"] = new JsonArray("Special reference must be unique.") }, StatusCodes.Status400BadRequest);

            var id = "pi_test_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            var orderId = long.Parse(NewNumericId(9));
            var created = DateTime.UtcNow;
            var expiration = Number(body["expiration"]) is { } seconds && seconds > 0 ? seconds : 3600;
            var intention = new JsonObject
            {
                ["id"] = id,
                ["object"] = "paymentintention",
                ["client_secret"] = "egy_csk_test_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                ["intention_order_id"] = orderId,
                ["status"] = "intended",
                ["created"] = created.ToString("yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.InvariantCulture),
                ["expires_at"] = Unix(created) + expiration,
                ["intention_detail"] = new JsonObject
                {
                    ["amount"] = amount,
                    ["currency"] = body["currency"]!.DeepClone(),
                    ["items"] = items.DeepClone(),
                    ["billing_data"] = billing!.DeepClone()
                },
                ["payment_methods"] = new JsonArray(methods.Select(m => (JsonNode)JsonValue.Create(m!.Value)).ToArray()),
                ["payment_keys"] = new JsonArray(methods.Select(m => (JsonNode)new JsonObject
                {
                    ["integration"] = m,
                    ["key"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(),
                    ["gateway_type"] = "VPC",
                    ["order_id"] = orderId
                }).ToArray()),
                ["special_reference"] = reference,
                ["extras"] = new JsonObject { ["creation_extras"] = body["extras"]?.DeepClone(), ["confirmation_extras"] = null },
                ["notification_url"] = body["notification_url"]?.DeepClone(),
                ["redirection_url"] = body["redirection_url"]?.DeepClone(),
                ["confirmed"] = false
            };
            _intentions[id] = intention;
            return Json(intention, StatusCodes.Status201Created);
        }
    }

    private static long? Number(JsonNode? node) => node switch
    {
        JsonValue value when value.TryGetValue<long>(out var whole) => whole,
        JsonValue value when value.TryGetValue<int>(out var small) => small,
        JsonValue value when value.TryGetValue<string>(out var text) && long.TryParse(text, out var parsed) => parsed,
        _ => null
    };

    private IResult CheckoutPage(string? publicKey, string? clientSecret)
    {
        // When PaymobPublicKey is empty, any public key, or none, opens the page, whereas Paymob's
        // checkout rejects an unknown public key.
        if (_options.PaymobPublicKey.Length > 0 && publicKey != _options.PaymobPublicKey)
            return Results.Content("<!doctype html><html><body><h1>Invalid public key</h1></body></html>", "text/html; charset=utf-8", statusCode: 401);
        JsonObject? intention;
        lock (_gate) intention = _intentions.Values.FirstOrDefault(i => (string?)i["client_secret"] == clientSecret);
        if (intention is null)
            return Results.NotFound();

        var detail = intention["intention_detail"]!;
        var id = Html((string)intention["id"]!);
        var lines = string.Concat((detail["items"] as JsonArray ?? []).Select(i =>
            $"<li>{Html((string?)i?["name"] ?? string.Empty)} × {i?["quantity"]}: {(Number(i?["amount"]) ?? 0) / 100m:0.00}</li>"));
        var page = $"<h1>Paymob checkout (local stand-in)</h1><ul>{lines}</ul>" +
                   $"<p>Total: {(Number(detail["amount"]) ?? 0) / 100m:0.00} {Html((string)detail["currency"]!)}</p><p>Status: {Html((string)intention["status"]!)}</p>" +
                   $"<p>Intention: {id}</p>";
        return Results.Content($"<!doctype html><html><body>{page}</body></html>", "text/html; charset=utf-8");
    }

    /// <summary>The payer pays (or the bank declines, with ?success=false) the intention's order.</summary>
    private async Task<IResult> PayAsync(HttpContext ctx, string id)
    {
        var success = ctx.Request.Query["success"] != "false";
        JsonObject transaction;
        JsonObject intention;
        lock (_gate)
        {
            if (!_intentions.TryGetValue(id, out intention!))
                return Results.NotFound(new { error = $"No such intention: '{id}'" });
            if ((string?)intention["status"] == "paid")
                return Results.BadRequest(new { error = "The intention is already paid." });
            if ((long)intention["expires_at"]! < Now)
                return Results.BadRequest(new { error = "The intention has expired." });

            var detail = intention["intention_detail"]!;
            var created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.InvariantCulture);
            // The card details (pan "2346", MasterCard) and is_3d_secure are fixed, and
            // integration_id is always the intention's first payment method. Paymob instead
            // reports the card and the integration the payer actually used.
            transaction = new JsonObject
            {
                ["id"] = long.Parse(NewNumericId(9)),
                ["pending"] = false,
                ["amount_cents"] = Number(detail["amount"]),
                ["success"] = success,
                ["is_auth"] = false,
                ["is_capture"] = false,
                ["is_standalone_payment"] = true,
                ["is_voided"] = false,
                ["is_refunded"] = false,
                ["is_3d_secure"] = true,
                ["integration_id"] = Number(intention["payment_methods"]![0]),
                ["has_parent_transaction"] = false,
                ["order"] = new JsonObject
                {
                    ["id"] = intention["intention_order_id"]!.DeepClone(),
                    ["created_at"] = intention["created"]!.DeepClone(),
                    ["merchant_order_id"] = intention["special_reference"]?.DeepClone(),
                    ["amount_cents"] = Number(detail["amount"]),
                    ["currency"] = detail["currency"]!.DeepClone()
                },
                ["created_at"] = created,
                ["currency"] = detail["currency"]!.DeepClone(),
                ["error_occured"] = false,
                ["owner"] = _merchantId,
                ["source_data"] = new JsonObject { ["pan"] = "2346", ["type"] = "card", ["sub_type"] = "MasterCard" },
                ["payment_key_claims"] = new JsonObject
                {
                    ["extra"] = intention["extras"]?["creation_extras"]?.DeepClone(),
                    ["billing_data"] = detail["billing_data"]!.DeepClone(),
                    ["order_id"] = intention["intention_order_id"]!.DeepClone(),
                    ["amount_cents"] = Number(detail["amount"]),
                    ["currency"] = detail["currency"]!.DeepClone()
                },
                ["data"] = new JsonObject { ["message"] = success ? "Approved" : "Do not honour" },
                ["refunded_amount_cents"] = 0
            };
            _transactions[(long)transaction["id"]!] = transaction;
            if (success)
                intention["status"] = "paid";
            transaction = (JsonObject)transaction.DeepClone();
        }

        var delivery = await CallbackAsync(intention, transaction);
        return Results.Json(new { transaction, delivery });
    }

    /// <summary>The merchant refunds a paid transaction; Paymob reports it as refunded.</summary>
    private async Task<IResult> RefundAsync(long id)
    {
        JsonObject transaction;
        JsonObject? intention;
        lock (_gate)
        {
            if (!_transactions.TryGetValue(id, out transaction!))
                return Results.NotFound(new { error = $"No such transaction: {id}" });
            if (!(bool)transaction["success"]! || (bool)transaction["is_refunded"]!)
                return Results.BadRequest(new { error = "Only a successful, unrefunded transaction can be refunded." });
            // The full amount is always refunded, whereas Paymob also accepts partial refunds.
            transaction["is_refunded"] = true;
            transaction["refunded_amount_cents"] = transaction["amount_cents"]!.DeepClone();
            var orderId = (long)transaction["order"]!["id"]!;
            intention = _intentions.Values.FirstOrDefault(i => (long)i["intention_order_id"]! == orderId);
            transaction = (JsonObject)transaction.DeepClone();
        }

        var delivery = await CallbackAsync(intention, transaction);
        return Results.Json(new { transaction, delivery });
    }

    private Task<WebhookDelivery> CallbackAsync(JsonObject? intention, JsonObject transaction)
    {
        var hmac = Sign(transaction, _options.PaymobHmacSecret);
        var url = (string?)intention?["notification_url"] is { Length: > 0 } notify
            ? notify
            : string.IsNullOrWhiteSpace(_options.CallbackBaseUrl) ? null : _options.CallbackBaseUrl.TrimEnd('/') + "/webhooks/paymob";
        if (url is not null)
            url += (url.Contains('?') ? "&" : "?") + "hmac=" + hmac;
        var body = new JsonObject
        {
            ["type"] = "TRANSACTION",
            ["obj"] = transaction,
            ["issuer_bank"] = null,
            ["transaction_processed_callback_responses"] = string.Empty
        };
        return _sender.SendAsync("paymob:TRANSACTION", url, body.ToJsonString(), _ => []);
    }

    /// <summary>
    /// HMAC-SHA512, keyed by the HMAC secret, over the signed fields' values joined with no separator
    /// (null or missing as empty, booleans as true/false, numbers as written), in lower-case hex.
    /// </summary>
    private static string Sign(JsonObject transaction, string secret)
    {
        var message = new StringBuilder();
        foreach (var path in SignedFields)
        {
            JsonNode? node = transaction;
            foreach (var part in path.Split('.'))
                node = node is JsonObject obj ? obj[part] : null;
            message.Append(node switch
            {
                null => string.Empty,
                JsonValue value when value.TryGetValue<bool>(out var flag) => flag ? "true" : "false",
                JsonValue value when value.TryGetValue<string>(out var text) => text,
                _ => node.ToJsonString()
            });
        }
        return Convert.ToHexString(HMACSHA512.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(message.ToString())))
            .ToLowerInvariant();
    }
}
