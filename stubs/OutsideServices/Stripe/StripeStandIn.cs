// Stands in for the Stripe API (https://api.stripe.com/v1) as ValmeRex calls it through Stripe.net
// 53.1.0 from 005's StripeBillingGatewayService: customers (create, update), checkout sessions
// (create), subscriptions (get, update, cancel), billing portal sessions and configurations (create,
// list, update), products and prices (create, get, update). It keeps everything in memory and
// answers with the objects Stripe.net deserializes. Nothing is ever paid by itself: a checkout stays
// open and unpaid until a test call pays it (POST /_test/stripe/checkout/{id}/pay; the hosted page
// only shows what is bought), which then posts the signed webhook events to {CallbackBaseUrl}/webhooks/stripe.
// A change of billing interval leaves the new period's invoice open and the subscription past due
// until POST /_test/stripe/invoices/{id}/pay.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static ValmeRex.OutsideServices.StandInJson;
using static ValmeRex.OutsideServices.Stripe.StripeForm;

namespace ValmeRex.OutsideServices.Stripe;

public sealed class StripeStandIn
{
    private readonly OutsideServicesOptions _options;
    private readonly WebhookSender _sender;
    private readonly object _gate = new();
    private readonly Dictionary<string, JsonObject> _customers = [];
    private readonly Dictionary<string, JsonObject> _products = [];
    private readonly Dictionary<string, JsonObject> _prices = [];
    private readonly Dictionary<string, JsonObject> _sessions = [];
    private readonly Dictionary<string, List<(string PriceId, long Quantity)>> _sessionLines = [];
    private readonly Dictionary<string, JsonObject> _subscriptions = [];
    private readonly Dictionary<string, JsonObject> _invoices = [];
    private readonly Dictionary<string, JsonObject> _configurations = [];
    private readonly Dictionary<string, JsonObject> _portalSessions = [];
    private readonly Dictionary<string, Reply> _idempotent = [];

    private sealed record Reply(int Status, string Body);

    public StripeStandIn(OutsideServicesOptions options, WebhookSender sender)
    {
        _options = options;
        _sender = sender;
    }

    /// <summary>Any stored Stripe object by id (a copy), or null.</summary>
    public JsonObject? Find(string id)
    {
        lock (_gate)
        {
            foreach (var store in new[] { _customers, _products, _prices, _sessions, _subscriptions, _invoices, _configurations, _portalSessions })
            {
                if (store.TryGetValue(id, out var found))
                    return (JsonObject)found.DeepClone();
            }
            return null;
        }
    }

    public void Map(IEndpointRouteBuilder app)
    {
        var v1 = app.MapGroup("/v1");
        v1.MapPost("/customers", ctx => Api(ctx, (form, _) => CreateCustomer(form)));
        v1.MapPost("/customers/{id}", ctx => Api(ctx, (form, _) => UpdateCustomer(Id(ctx), form)));
        v1.MapPost("/checkout/sessions", ctx => Api(ctx, (form, _) => CreateCheckoutSession(SelfBase(ctx.Request), form)));
        v1.MapGet("/subscriptions/{id}", ctx => Api(ctx, (_, _) => Get(_subscriptions, "subscription", Id(ctx))));
        v1.MapPost("/subscriptions/{id}", ctx => Api(ctx, (form, events) => UpdateSubscription(SelfBase(ctx.Request), Id(ctx), form, events)));
        v1.MapDelete("/subscriptions/{id}", ctx => Api(ctx, (_, events) => CancelSubscription(Id(ctx), events)));
        v1.MapPost("/billing_portal/sessions", ctx => Api(ctx, (form, _) => CreatePortalSession(SelfBase(ctx.Request), form)));
        v1.MapGet("/billing_portal/configurations", ctx => Api(ctx, (form, _) => ListConfigurations(form)));
        v1.MapPost("/billing_portal/configurations", ctx => Api(ctx, (form, _) => CreateConfiguration(form)));
        v1.MapPost("/billing_portal/configurations/{id}", ctx => Api(ctx, (form, _) => UpdateConfiguration(Id(ctx), form)));
        v1.MapGet("/products/{id}", ctx => Api(ctx, (_, _) => Get(_products, "product", Id(ctx))));
        v1.MapPost("/products", ctx => Api(ctx, (form, _) => CreateProduct(form)));
        v1.MapPost("/products/{id}", ctx => Api(ctx, (form, _) => UpdateProduct(Id(ctx), form)));
        v1.MapGet("/prices/{id}", ctx => Api(ctx, (_, _) => Get(_prices, "price", Id(ctx))));
        v1.MapPost("/prices", ctx => Api(ctx, (form, _) => CreatePrice(form)));

        // The hosted pages the payer is sent to.
        app.MapGet("/checkout/{id}", (string id) => CheckoutPage(id));
        app.MapGet("/billing-portal/{id}", (string id) => PortalPage(id));

        // Test calls: what a payer, a bank or the passing of time would do.
        var test = app.MapGroup("/_test/stripe");
        test.MapPost("/checkout/{id}/pay", PayCheckoutAsync);
        test.MapPost("/subscriptions/{id}/renew", RenewAsync);
        test.MapPost("/invoices/{id}/pay", PayInvoiceAsync);
        test.MapGet("/objects/{id}", (string id) => Find(id) is { } found ? Json(found) : Results.NotFound());
    }

    private static string Id(HttpContext ctx) => (string)ctx.Request.RouteValues["id"]!;

    // ------------------------------------------------------------------ request handling

    private async Task Api(HttpContext ctx, Func<JsonObject, List<JsonObject>, Reply> handle)
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        var key = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : string.Empty;
        Reply reply;
        var events = new List<JsonObject>();
        // Any non-empty bearer key passes when no StripeSecretKey is set; Stripe answers 401 to
        // every key it did not issue.
        if (key.Length == 0 || (_options.StripeSecretKey.Length > 0 && key != _options.StripeSecretKey))
        {
            reply = Error(401, null, "Invalid API Key provided.", null);
        }
        else
        {
            var form = await ReadAsync(ctx.Request);
            var idempotencyKey = HttpMethods.IsPost(ctx.Request.Method) ? ctx.Request.Headers["Idempotency-Key"].ToString() : string.Empty;
            lock (_gate)
            {
                // A repeated Idempotency-Key replays the stored reply whatever the new parameters
                // are. Keys never expire here, and 400 and 404 replies are stored too. Stripe
                // instead answers a reuse with different parameters with an idempotency error,
                // drops keys after about a day and saves no reply for a request that failed
                // validation.
                if (idempotencyKey.Length > 0 && _idempotent.TryGetValue(idempotencyKey, out var earlier))
                {
                    reply = earlier;
                }
                else
                {
                    reply = handle(form, events);
                    if (idempotencyKey.Length > 0)
                        _idempotent[idempotencyKey] = reply;
                }
            }
        }

        // Events that follow an API call are delivered afterwards, as Stripe does.
        foreach (var stripeEvent in events)
            _ = Deliver(stripeEvent);

        ctx.Response.StatusCode = reply.Status;
        ctx.Response.ContentType = "application/json";
        ctx.Response.Headers["Request-Id"] = NewId("req_", 14);
        await ctx.Response.WriteAsync(reply.Body);
    }

    private static Reply Ok(JsonObject body) => new(200, body.ToJsonString());

    private static Reply Error(int status, string? code, string message, string? param)
        => new(status, new JsonObject
        {
            ["error"] = new JsonObject
            {
                ["code"] = code,
                ["message"] = message,
                ["param"] = param,
                ["type"] = "invalid_request_error"
            }
        }.ToJsonString());

    private static Reply Missing(string kind, string? id, string param = "id")
        => Error(404, "resource_missing", $"No such {kind}: '{id}'", param);

    private static Reply Invalid(string message, string? param = null) => Error(400, null, message, param);

    private static Reply Get(Dictionary<string, JsonObject> store, string kind, string id)
        => store.TryGetValue(id, out var found) ? Ok(found) : Missing(kind, id);

    private static void MergeMetadata(JsonObject target, JsonObject form)
    {
        if (!Has(form, "metadata"))
            return;
        var metadata = target["metadata"] as JsonObject ?? new JsonObject();
        foreach (var (key, value) in Metadata(form))
        {
            // An empty value unsets the key.
            if (string.IsNullOrEmpty(value?.ToString()))
                metadata.Remove(key);
            else
                metadata[key] = value.DeepClone();
        }
        target["metadata"] = metadata;
    }

    // ------------------------------------------------------------------ customers

    private Reply CreateCustomer(JsonObject form)
    {
        // Only email, name and metadata are kept; other customer parameters Stripe accepts, such
        // as description, phone or address, are ignored.
        var customer = new JsonObject
        {
            ["id"] = NewId("cus_", 14),
            ["object"] = "customer",
            ["created"] = Now,
            ["email"] = Text(form, "email"),
            ["name"] = Text(form, "name"),
            ["metadata"] = Metadata(form),
            ["livemode"] = false
        };
        _customers[(string)customer["id"]!] = customer;
        return Ok(customer);
    }

    private Reply UpdateCustomer(string id, JsonObject form)
    {
        if (!_customers.TryGetValue(id, out var customer))
            return Missing("customer", id);
        foreach (var field in new[] { "name", "email" })
        {
            if (Has(form, field))
                customer[field] = Text(form, field) is { Length: > 0 } value ? value : null;
        }
        MergeMetadata(customer, form);
        return Ok(customer);
    }

    // ------------------------------------------------------------------ products and prices

    private Reply CreateProduct(JsonObject form)
    {
        var id = Text(form, "id") is { Length: > 0 } given ? given : NewId("prod_", 14);
        if (_products.ContainsKey(id))
            return Error(400, "resource_already_exists", $"Product already exists: {id}", "id");
        if (Text(form, "name") is not { Length: > 0 } name)
            return Invalid("Missing required param: name.", "name");
        var product = new JsonObject
        {
            ["id"] = id,
            ["object"] = "product",
            ["active"] = Bool(form, "active") ?? true,
            ["created"] = Now,
            ["updated"] = Now,
            ["name"] = name,
            ["metadata"] = Metadata(form),
            ["livemode"] = false
        };
        _products[id] = product;
        return Ok(product);
    }

    private Reply UpdateProduct(string id, JsonObject form)
    {
        if (!_products.TryGetValue(id, out var product))
            return Missing("product", id);
        if (Text(form, "name") is { Length: > 0 } name)
            product["name"] = name;
        if (Bool(form, "active") is { } active)
            product["active"] = active;
        MergeMetadata(product, form);
        product["updated"] = Now;
        return Ok(product);
    }

    private Reply CreatePrice(JsonObject form)
    {
        var productId = Text(form, "product");
        if (productId is null)
            return Invalid("Missing required param: product.", "product");
        if (!_products.ContainsKey(productId))
            return Missing("product", productId, "product");
        // Only the length of the currency is checked, where Stripe rejects codes it does not
        // support.
        if (Text(form, "currency") is not { Length: 3 } currency)
            return Invalid("Missing required param: currency.", "currency");
        // unit_amount is required here, while Stripe also takes unit_amount_decimal or
        // custom_unit_amount in its place.
        if (Long(form, "unit_amount") is not { } unitAmount || unitAmount < 0)
            return Invalid("Missing required param: unit_amount.", "unit_amount");

        JsonObject? recurring = null;
        if (form["recurring"] is JsonObject recurringForm)
        {
            var interval = Text(recurringForm, "interval");
            if (interval is not ("day" or "week" or "month" or "year"))
                return Invalid("Invalid recurring[interval]: must be one of day, week, month, or year", "recurring[interval]");
            // usage_type is always licensed and any usage_type in the form is ignored, where
            // Stripe also accepts metered prices.
            recurring = new JsonObject
            {
                ["interval"] = interval,
                ["interval_count"] = Long(recurringForm, "interval_count") ?? 1,
                ["usage_type"] = "licensed"
            };
        }

        var lookupKey = Text(form, "lookup_key");
        if (lookupKey is not null)
        {
            var holder = _prices.Values.FirstOrDefault(p => (string?)p["lookup_key"] == lookupKey);
            if (holder is not null)
            {
                if (Bool(form, "transfer_lookup_key") != true)
                    return Invalid($"A price (`{holder["id"]}`) already uses that lookup key.", "lookup_key");
                holder["lookup_key"] = null;
            }
        }

        var price = new JsonObject
        {
            ["id"] = NewId("price_"),
            ["object"] = "price",
            ["active"] = Bool(form, "active") ?? true,
            ["billing_scheme"] = "per_unit",
            ["created"] = Now,
            ["currency"] = currency.ToLowerInvariant(),
            ["livemode"] = false,
            ["lookup_key"] = lookupKey,
            ["metadata"] = Metadata(form),
            ["product"] = productId,
            ["recurring"] = recurring,
            ["type"] = recurring is null ? "one_time" : "recurring",
            ["unit_amount"] = unitAmount,
            ["unit_amount_decimal"] = unitAmount.ToString()
        };
        _prices[(string)price["id"]!] = price;
        return Ok(price);
    }

    // ------------------------------------------------------------------ checkout

    private Reply CreateCheckoutSession(string self, JsonObject form)
    {
        var customerId = Text(form, "customer");
        if (customerId is not null && !_customers.ContainsKey(customerId))
            return Missing("customer", customerId, "customer");
        var mode = Text(form, "mode");
        if (mode is not ("subscription" or "payment" or "setup"))
            return Invalid("Missing required param: mode.", "mode");

        var lines = new List<(string PriceId, long Quantity)>();
        var index = 0;
        foreach (var line in form["line_items"] as JsonArray ?? [])
        {
            var priceId = Text(line, "price");
            if (priceId is null || !_prices.TryGetValue(priceId, out var price))
                return Missing("price", priceId, $"line_items[{index}][price]");
            if (!(bool)price["active"]!)
                return Invalid($"The price `{priceId}` is not active.", $"line_items[{index}][price]");
            if (mode == "subscription" && price["recurring"] is null)
                return Invalid("You must provide at least one recurring price in `subscription` mode when using prices.", "line_items");
            lines.Add((priceId, Long(line, "quantity") ?? 1));
            index++;
        }
        if (mode != "setup" && lines.Count == 0)
            return Invalid("`line_items` is required in `" + mode + "` mode.", "line_items");

        // Any expires_at in the request is ignored, so a session always lasts 24 hours; Stripe
        // lets the caller set it between 30 minutes and 24 hours.
        var id = NewId("cs_test_", 58);
        var first = lines.Count > 0 ? _prices[lines[0].PriceId] : null;
        // amount_total always equals amount_subtotal, because discount and tax parameters that
        // Stripe would apply are not read.
        var session = new JsonObject
        {
            ["id"] = id,
            ["object"] = "checkout.session",
            ["amount_subtotal"] = lines.Sum(l => (long)_prices[l.PriceId]["unit_amount"]! * l.Quantity),
            ["amount_total"] = lines.Sum(l => (long)_prices[l.PriceId]["unit_amount"]! * l.Quantity),
            ["cancel_url"] = Text(form, "cancel_url"),
            ["created"] = Now,
            ["currency"] = first?["currency"]?.DeepClone(),
            ["customer"] = customerId,
            ["expires_at"] = Now + 24 * 3600,
            ["invoice"] = null,
            ["livemode"] = false,
            ["metadata"] = Metadata(form),
            ["mode"] = mode,
            ["payment_status"] = mode == "setup" ? "no_payment_required" : "unpaid",
            ["status"] = "open",
            ["subscription"] = null,
            ["success_url"] = Text(form, "success_url"),
            ["url"] = $"{self}/checkout/{id}"
        };
        _sessions[id] = session;
        _sessionLines[id] = lines;
        return Ok(session);
    }

    private async Task<IResult> PayCheckoutAsync(HttpContext ctx, string id)
    {
        var self = SelfBase(ctx.Request);
        var events = new List<JsonObject>();
        JsonObject session;
        lock (_gate)
        {
            if (!_sessions.TryGetValue(id, out session!))
                return Results.NotFound(new { error = $"No such checkout.session: '{id}'" });
            // A session past expires_at keeps status open here and is only refused; Stripe moves
            // it to expired and sends checkout.session.expired.
            if ((string?)session["status"] != "open" || (long)session["expires_at"]! < Now)
                return Results.BadRequest(new { error = "This checkout session is no longer open." });

            var now = DateTime.UtcNow;
            session["status"] = "complete";
            session["payment_status"] = "paid";
            session["url"] = null;
            // Only these four events are sent for a subscription checkout; Stripe also sends
            // invoice and payment intent events such as invoice.created, invoice.finalized and
            // invoice.payment_succeeded.
            if ((string?)session["mode"] == "subscription")
            {
                var subscription = NewSubscription((string)session["customer"]!, _sessionLines[id], now);
                var invoice = NewInvoice(self, subscription, paid: true, "subscription_create");
                session["subscription"] = subscription["id"]!.DeepClone();
                session["invoice"] = invoice["id"]!.DeepClone();
                events.Add(Event("customer.subscription.created", subscription, null));
                events.Add(Event("checkout.session.completed", session, null));
                events.Add(Event("customer.subscription.updated", subscription, new JsonObject { ["status"] = "incomplete" }));
                events.Add(Event("invoice.paid", invoice, null));
            }
            else
            {
                events.Add(Event("checkout.session.completed", session, null));
            }
        }

        var deliveries = await DeliverAllAsync(events);
        return Results.Json(new { session = Find(id), deliveries });
    }

    private JsonObject NewSubscription(string customerId, List<(string PriceId, long Quantity)> lines, DateTime start)
    {
        var id = NewId("sub_");
        var end = PeriodEnd(_prices[lines[0].PriceId], start);
        var items = lines.Select(line => (JsonNode)new JsonObject
        {
            ["id"] = NewId("si_", 14),
            ["object"] = "subscription_item",
            ["created"] = Unix(start),
            ["current_period_start"] = Unix(start),
            ["current_period_end"] = Unix(end),
            ["metadata"] = new JsonObject(),
            ["price"] = _prices[line.PriceId].DeepClone(),
            ["quantity"] = line.Quantity,
            ["subscription"] = id
        }).ToArray();
        var subscription = new JsonObject
        {
            ["id"] = id,
            ["object"] = "subscription",
            ["billing_cycle_anchor"] = Unix(start),
            ["cancel_at"] = null,
            ["cancel_at_period_end"] = false,
            ["canceled_at"] = null,
            ["collection_method"] = "charge_automatically",
            ["created"] = Unix(start),
            ["currency"] = _prices[lines[0].PriceId]["currency"]!.DeepClone(),
            ["customer"] = customerId,
            ["ended_at"] = null,
            ["items"] = new JsonObject
            {
                ["object"] = "list",
                ["data"] = new JsonArray(items),
                ["has_more"] = false,
                ["total_count"] = items.Length,
                ["url"] = $"/v1/subscription_items?subscription={id}"
            },
            ["latest_invoice"] = null,
            ["livemode"] = false,
            ["metadata"] = new JsonObject(),
            ["start_date"] = Unix(start),
            ["status"] = "active"
        };
        _subscriptions[id] = subscription;
        return subscription;
    }

    private static DateTime PeriodEnd(JsonNode price, DateTime start)
    {
        var count = (int)(long)(price["recurring"]?["interval_count"] ?? 1L);
        return (string?)price["recurring"]?["interval"] switch
        {
            "day" => start.AddDays(count),
            "week" => start.AddDays(7 * count),
            "year" => start.AddYears(count),
            _ => start.AddMonths(count)
        };
    }

    private static JsonArray Items(JsonObject subscription) => (JsonArray)subscription["items"]!["data"]!;

    /// <summary>The invoice for the subscription's current period.</summary>
    private JsonObject NewInvoice(string self, JsonObject subscription, bool paid, string billingReason)
    {
        var id = NewId("in_");
        var amount = Items(subscription).Sum(item => (long)item!["price"]!["unit_amount"]! * (long)item["quantity"]!);
        var first = Items(subscription)[0]!;
        var invoice = new JsonObject
        {
            ["id"] = id,
            ["object"] = "invoice",
            ["amount_due"] = amount,
            ["amount_paid"] = paid ? amount : 0,
            ["amount_remaining"] = paid ? 0 : amount,
            ["attempt_count"] = 1L,
            ["attempted"] = true,
            ["billing_reason"] = billingReason,
            ["collection_method"] = "charge_automatically",
            ["created"] = Now,
            ["currency"] = subscription["currency"]!.DeepClone(),
            ["customer"] = subscription["customer"]!.DeepClone(),
            ["hosted_invoice_url"] = $"{self}/_test/stripe/objects/{id}",
            ["invoice_pdf"] = $"{self}/_test/stripe/objects/{id}",
            ["livemode"] = false,
            ["metadata"] = new JsonObject(),
            ["number"] = $"VR-{_invoices.Count + 1:D4}",
            ["parent"] = new JsonObject
            {
                ["type"] = "subscription_details",
                ["quote_details"] = null,
                ["subscription_details"] = new JsonObject
                {
                    ["metadata"] = subscription["metadata"]!.DeepClone(),
                    ["subscription"] = subscription["id"]!.DeepClone()
                }
            },
            ["period_start"] = first["current_period_start"]!.DeepClone(),
            ["period_end"] = first["current_period_end"]!.DeepClone(),
            ["status"] = paid ? "paid" : "open",
            ["subtotal"] = amount,
            ["total"] = amount
        };
        _invoices[id] = invoice;
        subscription["latest_invoice"] = id;
        return invoice;
    }

    // ------------------------------------------------------------------ subscriptions

    private Reply UpdateSubscription(string self, string id, JsonObject form, List<JsonObject> events)
    {
        if (!_subscriptions.TryGetValue(id, out var subscription))
            return Missing("subscription", id);
        // Every update of a canceled subscription is refused here, metadata included; Stripe still
        // accepts metadata and cancellation_details changes on one.
        if ((string?)subscription["status"] == "canceled")
            return Invalid("A canceled subscription can only update its cancellation_details and metadata.");
        // proration_behavior is only validated: no proration items or invoice follow from it
        // unless the interval changes, where Stripe creates proration invoice items or bills them
        // at once.
        if (Text(form, "proration_behavior") is { } proration && proration is not ("create_prorations" or "none" or "always_invoice"))
            return Invalid("Invalid proration_behavior: must be one of create_prorations, none, or always_invoice", "proration_behavior");

        var previous = new JsonObject();
        // Each entry must name an existing item; Stripe also adds an item for an entry with a
        // price and no id, and removes one marked deleted.
        if (form["items"] is JsonArray changes)
        {
            var before = subscription["items"]!.DeepClone();
            var index = 0;
            foreach (var change in changes)
            {
                var itemId = Text(change, "id");
                var item = Items(subscription).FirstOrDefault(i => (string?)i!["id"] == itemId);
                if (item is null)
                    return Invalid($"Invalid subscription item: {itemId}", $"items[{index}][id]");
                if (Text(change, "price") is { } priceId)
                {
                    if (!_prices.TryGetValue(priceId, out var price))
                        return Missing("price", priceId, $"items[{index}][price]");
                    if (price["recurring"] is null)
                        return Invalid($"The price specified is set to `type=one_time` but this field only accepts prices with `type=recurring`.", $"items[{index}][price]");
                    item["price"] = price.DeepClone();
                }
                if (Long(change, "quantity") is { } quantity)
                    item["quantity"] = quantity;
                index++;
            }
            previous["items"] = before;

            // A change of billing interval starts a new period now, billed at once; the payment
            // fails (the stand-in never takes one by itself), so the subscription is past due
            // until a test call pays the invoice.
            var oldRecurring = before["data"]![0]!["price"]!["recurring"]!;
            var newRecurring = Items(subscription)[0]!["price"]!["recurring"]!;
            if ((string?)oldRecurring["interval"] != (string?)newRecurring["interval"]
                || (long)oldRecurring["interval_count"]! != (long)newRecurring["interval_count"]!)
            {
                var start = DateTime.UtcNow;
                foreach (var item in Items(subscription))
                {
                    item!["current_period_start"] = Unix(start);
                    item["current_period_end"] = Unix(PeriodEnd(item["price"]!, start));
                }
                subscription["billing_cycle_anchor"] = Unix(start);
                previous["status"] = subscription["status"]!.DeepClone();
                subscription["status"] = "past_due";
                events.Add(Event("invoice.payment_failed", NewInvoice(self, subscription, paid: false, "subscription_update"), null));
            }
        }

        // Only cancel_at_period_end is read; a cancel_at timestamp in the form, which Stripe
        // accepts, is ignored.
        if (Bool(form, "cancel_at_period_end") is { } atPeriodEnd)
        {
            previous["cancel_at_period_end"] = subscription["cancel_at_period_end"]!.DeepClone();
            previous["cancel_at"] = subscription["cancel_at"]?.DeepClone();
            subscription["cancel_at_period_end"] = atPeriodEnd;
            subscription["cancel_at"] = atPeriodEnd ? Items(subscription)[0]!["current_period_end"]!.DeepClone() : null;
        }

        MergeMetadata(subscription, form);
        if (previous.Count > 0)
            events.Add(Event("customer.subscription.updated", subscription, previous));
        return Ok(subscription);
    }

    /// <summary>
    /// invoice_now and prorate, which Stripe accepts on cancellation, are ignored, and the
    /// subscription always ends at once.
    /// </summary>
    private Reply CancelSubscription(string id, List<JsonObject> events)
    {
        if (!_subscriptions.TryGetValue(id, out var subscription))
            return Missing("subscription", id);
        if ((string?)subscription["status"] == "canceled")
            return Invalid($"This subscription has already been canceled: {id}");
        End(subscription);
        events.Add(Event("customer.subscription.deleted", subscription, null));
        return Ok(subscription);
    }

    private static void End(JsonObject subscription)
    {
        subscription["status"] = "canceled";
        subscription["canceled_at"] = Now;
        subscription["ended_at"] = Now;
        subscription["cancel_at_period_end"] = false;
    }

    /// <summary>
    /// The period's end arrives: a subscription set to cancel at period end ends; any other is
    /// billed for the next period, paid unless ?outcome=failed, which leaves it past due.
    /// </summary>
    private async Task<IResult> RenewAsync(HttpContext ctx, string id)
    {
        var self = SelfBase(ctx.Request);
        var failed = ctx.Request.Query["outcome"] == "failed";
        var events = new List<JsonObject>();
        lock (_gate)
        {
            if (!_subscriptions.TryGetValue(id, out var subscription))
                return Results.NotFound(new { error = $"No such subscription: '{id}'" });
            if ((string?)subscription["status"] == "canceled")
                return Results.BadRequest(new { error = "The subscription is canceled." });

            if ((bool)subscription["cancel_at_period_end"]!)
            {
                End(subscription);
                events.Add(Event("customer.subscription.deleted", subscription, null));
            }
            else
            {
                var previous = new JsonObject { ["items"] = subscription["items"]!.DeepClone(), ["status"] = subscription["status"]!.DeepClone() };
                foreach (var item in Items(subscription))
                {
                    var start = DateTimeOffset.FromUnixTimeSeconds((long)item!["current_period_end"]!).UtcDateTime;
                    item["current_period_start"] = Unix(start);
                    item["current_period_end"] = Unix(PeriodEnd(item["price"]!, start));
                }
                var invoice = NewInvoice(self, subscription, paid: !failed, "subscription_cycle");
                subscription["status"] = failed ? "past_due" : "active";
                events.Add(Event(failed ? "invoice.payment_failed" : "invoice.paid", invoice, null));
                events.Add(Event("customer.subscription.updated", subscription, previous));
            }
        }

        var deliveries = await DeliverAllAsync(events);
        return Results.Json(new { subscription = Find(id), deliveries });
    }

    /// <summary>The customer pays an open invoice (after a failed attempt); the subscription is active again.</summary>
    private async Task<IResult> PayInvoiceAsync(string id)
    {
        var events = new List<JsonObject>();
        lock (_gate)
        {
            if (!_invoices.TryGetValue(id, out var invoice))
                return Results.NotFound(new { error = $"No such invoice: '{id}'" });
            if ((string?)invoice["status"] != "open")
                return Results.BadRequest(new { error = "Only an open invoice can be paid." });
            invoice["status"] = "paid";
            invoice["amount_paid"] = invoice["amount_due"]!.DeepClone();
            invoice["amount_remaining"] = 0;
            invoice["attempt_count"] = (long)invoice["attempt_count"]! + 1;
            events.Add(Event("invoice.paid", invoice, null));

            if ((string?)invoice["parent"]?["subscription_details"]?["subscription"] is { } subscriptionId
                && _subscriptions.TryGetValue(subscriptionId, out var subscription)
                && (string?)subscription["status"] == "past_due")
            {
                subscription["status"] = "active";
                events.Add(Event("customer.subscription.updated", subscription, new JsonObject { ["status"] = "past_due" }));
            }
        }

        var deliveries = await DeliverAllAsync(events);
        return Results.Json(new { invoice = Find(id), deliveries });
    }

    // ------------------------------------------------------------------ billing portal

    private Reply ListConfigurations(JsonObject form)
    {
        var active = Bool(form, "active");
        // Every matching configuration comes back in one page with has_more false; limit and
        // starting_after are ignored, where Stripe pages ten by default.
        var data = _configurations.Values
            .Where(c => active is null || (bool)c["active"]! == active)
            .OrderByDescending(c => (long)c["created"]!)
            .Select(c => (JsonNode)c.DeepClone())
            .ToArray();
        return Ok(new JsonObject
        {
            ["object"] = "list",
            ["data"] = new JsonArray(data),
            ["has_more"] = false,
            ["url"] = "/v1/billing_portal/configurations"
        });
    }

    private Reply CreateConfiguration(JsonObject form)
    {
        if (form["features"] is not JsonObject features)
            return Invalid("Missing required param: features.", "features");
        var configuration = new JsonObject
        {
            ["id"] = NewId("bpc_"),
            ["object"] = "billing_portal.configuration",
            ["active"] = true,
            ["business_profile"] = Typed(form["business_profile"]) ?? new JsonObject(),
            ["created"] = Now,
            ["default_return_url"] = Text(form, "default_return_url"),
            ["features"] = Typed(features),
            ["is_default"] = _configurations.Count == 0,
            ["livemode"] = false,
            ["metadata"] = Metadata(form),
            ["name"] = Text(form, "name"),
            ["updated"] = Now
        };
        _configurations[(string)configuration["id"]!] = configuration;
        return Ok(configuration);
    }

    private Reply UpdateConfiguration(string id, JsonObject form)
    {
        if (!_configurations.TryGetValue(id, out var configuration))
            return Missing("billing_portal.configuration", id);
        if (form["features"] is JsonObject features)
            Merge((JsonObject)configuration["features"]!, (JsonObject)Typed(features)!);
        if (Bool(form, "active") is { } active)
            configuration["active"] = active;
        if (Has(form, "name"))
            configuration["name"] = Text(form, "name");
        if (Has(form, "default_return_url"))
            configuration["default_return_url"] = Text(form, "default_return_url");
        MergeMetadata(configuration, form);
        configuration["updated"] = Now;
        return Ok(configuration);
    }

    /// <summary>Objects merge key by key; values and lists replace.</summary>
    private static void Merge(JsonObject target, JsonObject source)
    {
        foreach (var (key, value) in source.ToList())
        {
            if (value is JsonObject child && target[key] is JsonObject existing)
                Merge(existing, child);
            else
                target[key] = value?.DeepClone();
        }
    }

    private Reply CreatePortalSession(string self, JsonObject form)
    {
        var customerId = Text(form, "customer");
        if (customerId is null)
            return Invalid("Missing required param: customer.", "customer");
        if (!_customers.ContainsKey(customerId))
            return Missing("customer", customerId, "customer");

        string configurationId;
        if (Text(form, "configuration") is { Length: > 0 } given)
        {
            if (!_configurations.ContainsKey(given))
                return Missing("billing_portal.configuration", given, "configuration");
            configurationId = given;
        }
        else if (_configurations.Values.FirstOrDefault(c => (bool)c["is_default"]!) is { } fallback)
        {
            configurationId = (string)fallback["id"]!;
        }
        else
        {
            return Invalid("You can't create a portal session in test mode until you save your customer portal settings in test mode.");
        }

        var id = NewId("bps_");
        var session = new JsonObject
        {
            ["id"] = id,
            ["object"] = "billing_portal.session",
            ["configuration"] = configurationId,
            ["created"] = Now,
            ["customer"] = customerId,
            ["livemode"] = false,
            ["locale"] = null,
            ["on_behalf_of"] = null,
            ["return_url"] = Text(form, "return_url"),
            ["url"] = $"{self}/billing-portal/{id}"
        };
        _portalSessions[id] = session;
        return Ok(session);
    }

    // ------------------------------------------------------------------ pages

    private IResult CheckoutPage(string id)
    {
        lock (_gate)
        {
            if (!_sessions.TryGetValue(id, out var session))
                return Results.NotFound();
            var lines = string.Concat(_sessionLines[id].Select(l =>
            {
                var price = _prices[l.PriceId];
                var product = _products.TryGetValue((string)price["product"]!, out var p) ? (string?)p["name"] : null;
                return $"<li>{Html(product ?? l.PriceId)} × {l.Quantity}: {(long)price["unit_amount"]! / 100m:0.00} {Html(((string)price["currency"]!).ToUpperInvariant())}" +
                       $"{(price["recurring"] is { } r ? " / " + Html((string)r["interval"]!) : string.Empty)}</li>";
            }));
            var body = $"<h1>Stripe checkout (local stand-in)</h1><ul>{lines}</ul><p>Status: {Html((string)session["status"]!)}, {Html((string)session["payment_status"]!)}</p>" +
                       ((string?)session["cancel_url"] is { Length: > 0 } cancel ? $"<p><a href=\"{Html(cancel)}\">Cancel</a></p>" : string.Empty);
            return Results.Content($"<!doctype html><html><body>{body}</body></html>", "text/html; charset=utf-8");
        }
    }

    private IResult PortalPage(string id)
    {
        lock (_gate)
        {
            if (!_portalSessions.TryGetValue(id, out var session))
                return Results.NotFound();
            var subscriptions = string.Concat(_subscriptions.Values
                .Where(s => (string?)s["customer"] == (string?)session["customer"])
                .Select(s => $"<li>{Html((string)s["id"]!)}: {Html((string)s["status"]!)}{((bool)s["cancel_at_period_end"]! ? " (cancels at period end)" : string.Empty)}</li>"));
            var back = (string?)session["return_url"] is { Length: > 0 } url ? $"<p><a href=\"{Html(url)}\">Return</a></p>" : string.Empty;
            return Results.Content($"<!doctype html><html><body><h1>Stripe billing portal (local stand-in)</h1><ul>{subscriptions}</ul>{back}</body></html>", "text/html; charset=utf-8");
        }
    }

    // ------------------------------------------------------------------ webhooks

    private JsonObject Event(string type, JsonObject dataObject, JsonObject? previousAttributes)
    {
        var data = new JsonObject { ["object"] = dataObject.DeepClone() };
        if (previousAttributes is not null)
            data["previous_attributes"] = previousAttributes.DeepClone();
        // request.id is always null here, while Stripe fills it with the id of the API request
        // that caused the event.
        return new JsonObject
        {
            ["id"] = NewId("evt_"),
            ["object"] = "event",
            ["api_version"] = _options.StripeApiVersion,
            ["created"] = Now,
            ["data"] = data,
            ["livemode"] = false,
            ["pending_webhooks"] = 1,
            ["request"] = new JsonObject { ["id"] = null, ["idempotency_key"] = null },
            ["type"] = type
        };
    }

    private Task<WebhookDelivery> Deliver(JsonObject stripeEvent)
    {
        var url = string.IsNullOrWhiteSpace(_options.CallbackBaseUrl) ? null : _options.CallbackBaseUrl.TrimEnd('/') + "/webhooks/stripe";
        return _sender.SendAsync("stripe:" + stripeEvent["type"], url, stripeEvent.ToJsonString(), body =>
        {
            // Stripe-Signature: t=<unix time>,v1=<hex HMAC-SHA256 of "<t>.<body>" keyed by the webhook secret>.
            var timestamp = Now;
            var signature = Convert.ToHexString(HMACSHA256.HashData(
                Encoding.UTF8.GetBytes(_options.StripeWebhookSecret),
                Encoding.UTF8.GetBytes($"{timestamp}.{body}"))).ToLowerInvariant();
            return [KeyValuePair.Create("Stripe-Signature", $"t={timestamp},v1={signature}")];
        });
    }

    private async Task<List<WebhookDelivery>> DeliverAllAsync(List<JsonObject> events)
    {
        var sent = events.Select(Deliver).ToList();
        return [.. await Task.WhenAll(sent)];
    }
}
