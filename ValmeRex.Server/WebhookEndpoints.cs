/*
 * Maps anonymous inbound callbacks for two payment services and WhatsApp under /webhooks, plus a
 * public calendar feed route. Each handler reads the body itself and hands it, with the provider's
 * signature value, to a service that validates and processes it. A valid result gives 200, and an
 * invalid one gives 400 with the service's error message. Antiforgery is disabled for the group
 * because these posts are not submitted from the site's own forms.
 */
using ValmeRex.Services.Implementations;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Server;

/// <summary>
/// Anonymous callbacks from outside services (each checks its own signature) and the doctor's
/// calendar feed. The raw body is passed on unchanged, because the signatures cover the raw bytes.
/// </summary>
public static class WebhookEndpoints
{
    public static void MapWebhookEndpoints(this IEndpointRouteBuilder app)
    {
        var hooks = app.MapGroup("/webhooks").AllowAnonymous().DisableAntiforgery();

        hooks.MapPost("stripe", async (HttpRequest request, IBillingGatewayService billing, CancellationToken ct) =>
        {
            // The body is decoded as UTF-8 text and passed whole to the service; a missing
            // Stripe-Signature header becomes an empty string.
            var payload = await new StreamReader(request.Body).ReadToEndAsync(ct);
            var result = await billing.ProcessWebhookAsync(payload, request.Headers["Stripe-Signature"].ToString(), ct);
            return result.Valid ? Results.Ok() : Results.BadRequest(new { error = result.GetErrorMessage() });
        });

        hooks.MapPost("paymob", async (HttpRequest request, IPaymobBillingService paymob, CancellationToken ct) =>
        {
            var payload = await new StreamReader(request.Body).ReadToEndAsync(ct);
            // For this service the HMAC arrives in the query string rather than in a header.
            var result = await paymob.ProcessCallbackAsync(payload, request.Query["hmac"].ToString(), ct);
            return result.Valid ? Results.Ok() : Results.BadRequest(new { error = result.GetErrorMessage() });
        });

        hooks.MapGet("whatsapp", (HttpRequest request, IWhatsAppWebhookReceiver receiver) =>
            receiver.VerifySubscription(request.Query["hub.mode"].ToString(), request.Query["hub.verify_token"], request.Query["hub.challenge"]) is { } challenge
                ? Results.Text(challenge)
                : Results.StatusCode(StatusCodes.Status403Forbidden));

        hooks.MapPost("whatsapp", async (HttpRequest request, IWhatsAppWebhookReceiver receiver, CancellationToken ct) =>
        {
            // The body is kept as raw bytes so the signature check and processing see exactly what
            // was sent. A bad signature stops with 401 before ReceiveAsync runs.
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer, ct);
            var signature = request.Headers["X-Hub-Signature-256"].ToString();
            var body = buffer.ToArray();
            if (!receiver.HasValidSignature(body, signature))
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            var result = await receiver.ReceiveAsync(body, signature, ct);
            return result.Valid ? Results.Ok() : Results.BadRequest(new { error = result.GetErrorMessage() });
        });

        // Registered on app rather than the hooks group, so this route lives at FeedPathPrefix
        // instead of under /webhooks and needs its own AllowAnonymous.
        app.MapGet(ExternalCalendarService.FeedPathPrefix + "{file}", async (string file, IExternalCalendarService calendars, CancellationToken ct) =>
        {
            // The suffix is matched case-insensitively and then removed, so a file named key plus
            // suffix looks up key. A name without the suffix, or an empty feed, gives 404.
            if (!file.EndsWith(ExternalCalendarService.FeedPathSuffix, StringComparison.OrdinalIgnoreCase))
                return Results.NotFound();
            var feed = await calendars.GetCalendarFeedAsync(file[..^ExternalCalendarService.FeedPathSuffix.Length], ct);
            return string.IsNullOrEmpty(feed) ? Results.NotFound() : Results.Text(feed, "text/calendar; charset=utf-8");
        }).AllowAnonymous();
    }
}
