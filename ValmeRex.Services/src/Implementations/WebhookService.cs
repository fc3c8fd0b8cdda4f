/*
 * Stores outgoing webhook subscriptions, records published events and delivers them over HTTP
 * within the publishing call. PublishEventAsync saves the event log first, picks the active
 * subscriptions whose comma-separated list matches the type, and calls DeliverAsync for each in
 * turn. DeliverAsync adds one delivery row per attempt and updates the subscription's counters. A
 * final SaveChangesAsync writes those rows together with the dispatched flag. Create and update
 * share Validate and Apply, and the DTOs never carry the secret or the custom headers. Deletion is
 * soft, and the Subscriptions property hides deleted rows from every query built on it.
 */
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Outgoing webhooks. A published event is logged, then posted to every active subscription that
/// lists its type ("*" takes every event). A subscription with a secret gets an
/// X-ValmeRex-Signature header: "sha256=" and the hex HMAC-SHA256 of the body. Each attempt is
/// recorded as a delivery; a failed one is retried up to MaxRetries times.
/// </summary>
public class WebhookService : IWebhookService
{
    /// <summary>
    /// Sent on every attempt, carrying the trimmed event type.
    /// </summary>
    public const string EventHeader = "X-ValmeRex-Event";
    /// <summary>
    /// Added only when the subscription has a non-empty secret.
    /// </summary>
    public const string SignatureHeader = "X-ValmeRex-Signature";

    /// <summary>How many event log rows are listed, newest first.</summary>
    private const int EventLogLimit = 200;

    private readonly ClinicDbContext _context;
    private readonly IHttpClientFactory _httpClientFactory;

    public WebhookService(ClinicDbContext context, IHttpClientFactory httpClientFactory)
    {
        _context = context;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Rows read through this are tracked, so changes to them are saved. Read-only callers add
    /// AsNoTracking.
    /// </summary>
    private IQueryable<WebhookSubscription> Subscriptions => _context.Set<WebhookSubscription>().Where(s => !s.IsDeleted);

    public async Task<OperationResult<IEnumerable<WebhookSubscriptionDto>>> GetSubscriptionsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var subscriptions = await Subscriptions.AsNoTracking().OrderBy(s => s.Name).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<WebhookSubscriptionDto>>.Success(subscriptions.Select(MapToDto).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<WebhookSubscriptionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<WebhookSubscriptionDto>> CreateSubscriptionAsync(WebhookSubscriptionCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var problem = Validate(dto);
            if (problem != null) return OperationResult<WebhookSubscriptionDto>.Failure(problem);
            // New subscriptions start active, and neither update nor Apply changes IsActive
            // afterwards.
            var subscription = new WebhookSubscription { IsActive = true, CreatedAt = DateTime.UtcNow };
            Apply(subscription, dto);
            _context.Set<WebhookSubscription>().Add(subscription);
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<WebhookSubscriptionDto>.Success(MapToDto(subscription));
        }
        catch (Exception ex) { return OperationResult<WebhookSubscriptionDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// A blank secret or headers value keeps the stored one, since reads never return them.
    /// </summary>
    public async Task<OperationResult<WebhookSubscriptionDto>> UpdateSubscriptionAsync(Guid id, WebhookSubscriptionCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var problem = Validate(dto);
            if (problem != null) return OperationResult<WebhookSubscriptionDto>.Failure(problem);
            // Goes through Subscriptions, so a soft-deleted subscription gives not-found instead
            // of being revived.
            var subscription = await Subscriptions.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
            if (subscription == null) return NotFound<WebhookSubscriptionDto>("WebhookSubscription");
            Apply(subscription, dto);
            subscription.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<WebhookSubscriptionDto>.Success(MapToDto(subscription));
        }
        catch (Exception ex) { return OperationResult<WebhookSubscriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteSubscriptionAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var subscription = await Subscriptions.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
            if (subscription == null) return NotFound("WebhookSubscription");
            // Clears IsActive as well, so delivery's IsActive filter also skips the row.
            subscription.IsDeleted = true;
            subscription.IsActive = false;
            subscription.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<EventLogDto>>> GetEventLogsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only the 200 newest events by occurrence time are returned.
            var events = await _context.EventLogs.AsNoTracking()
                .Where(e => !e.IsDeleted)
                .OrderByDescending(e => e.OccurredAt)
                .Take(EventLogLimit)
                .ToListAsync(cancellationToken);
            var ids = events.Select(e => e.Id).ToList();
            // Counts the deliveries of those events in one grouped query. An event with no
            // delivery rows has no key, and GetValueOrDefault gives 0.
            var counts = await _context.WebhookDeliveries.AsNoTracking()
                .Where(d => ids.Contains(d.EventLogId))
                .GroupBy(d => d.EventLogId)
                .Select(g => new { g.Key, Count = g.Count() })
                .ToDictionaryAsync(g => g.Key, g => g.Count, cancellationToken);
            return OperationResult<IEnumerable<EventLogDto>>.Success(
                events.Select(e => MapToDto(e, counts.GetValueOrDefault(e.Id))).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<EventLogDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<WebhookDeliveryDto>>> GetDeliveriesAsync(Guid subscriptionId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Reads the name without the soft-delete filter, so deliveries of a deleted
            // subscription still show its name. An unknown id gives a null name.
            var name = await _context.Set<WebhookSubscription>().AsNoTracking()
                .Where(s => s.Id == subscriptionId)
                .Select(s => s.Name)
                .FirstOrDefaultAsync(cancellationToken);
            var deliveries = await _context.WebhookDeliveries.AsNoTracking()
                .Where(d => d.SubscriptionId == subscriptionId)
                .OrderByDescending(d => d.AttemptedAt)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<WebhookDeliveryDto>>.Success(deliveries.Select(d => new WebhookDeliveryDto
            {
                Id = d.Id,
                SubscriptionId = d.SubscriptionId,
                SubscriptionName = name,
                EventLogId = d.EventLogId,
                Status = d.Status,
                HttpStatusCode = d.HttpStatusCode,
                AttemptNumber = d.AttemptNumber,
                AttemptedAt = d.AttemptedAt,
                DurationMs = d.DurationMs,
                ErrorMessage = d.ErrorMessage
            }).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<WebhookDeliveryDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<EventLogDto>> PublishEventAsync(
        string eventType,
        string entityType,
        Guid? entityId,
        string payload,
        Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A blank type is rejected before anything is saved. The type is stored trimmed, and
            // that trimmed value is what subscriptions are matched against.
            if (string.IsNullOrWhiteSpace(eventType)) return OperationResult<EventLogDto>.Failure("Event type is required.");

            var eventLog = new EventLog
            {
                EventType = eventType.Trim(),
                EntityType = entityType,
                EntityId = entityId,
                PayloadJson = payload,
                TriggeredByUserId = userId,
                OccurredAt = DateTime.UtcNow,
                CreatedAt = DateTime.UtcNow
            };
            _context.EventLogs.Add(eventLog);
            // Saved before dispatch, so the log row exists even if a later step throws and the
            // dispatched flag is never set.
            await _context.SaveChangesAsync(cancellationToken);

            // Only IsActive is filtered in the database. Type matching runs in memory because
            // Subscribes splits the stored string.
            var subscriptions = (await Subscriptions.Where(s => s.IsActive).ToListAsync(cancellationToken))
                .Where(s => Subscribes(s, eventLog.EventType))
                .ToList();
            var deliveries = 0;
            // Subscribers are served one after another, so the call takes as long as every attempt
            // against every matching endpoint.
            foreach (var subscription in subscriptions)
                deliveries += await DeliverAsync(subscription, eventLog, cancellationToken);

            // Set even when no subscription matched or every attempt failed. It means delivery was
            // tried, not that it succeeded.
            eventLog.IsDispatched = true;
            eventLog.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            // The count is the number of attempts across all subscriptions. For example, one
            // success plus one endpoint failing three times gives 4.
            return OperationResult<EventLogDto>.Success(MapToDto(eventLog, deliveries));
        }
        catch (Exception ex) { return OperationResult<EventLogDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Posts the event until one attempt succeeds or MaxRetries retries have failed, recording
    /// every attempt. Returns the number of attempts.
    /// </summary>
    private async Task<int> DeliverAsync(WebhookSubscription subscription, EventLog eventLog, CancellationToken cancellationToken)
    {
        // Serialized once, so every attempt and its signature use the same body text.
        var body = JsonSerializer.Serialize(new
        {
            id = eventLog.Id,
            eventType = eventLog.EventType,
            entityType = eventLog.EntityType,
            entityId = eventLog.EntityId,
            occurredAt = eventLog.OccurredAt,
            data = ParsePayload(eventLog.PayloadJson)
        });

        // A negative MaxRetries counts as 0. MaxRetries 2 gives 3 attempts, made back to back with
        // no delay.
        var attempts = Math.Max(0, subscription.MaxRetries) + 1;
        for (var attempt = 1; attempt <= attempts; attempt++)
        {
            var delivery = new WebhookDelivery
            {
                SubscriptionId = subscription.Id,
                EventLogId = eventLog.Id,
                AttemptNumber = attempt,
                AttemptedAt = DateTime.UtcNow,
                CreatedAt = DateTime.UtcNow
            };
            var watch = Stopwatch.StartNew();
            try
            {
                // A fresh named client per attempt, so the timeout set next applies only to this
                // request.
                using var client = _httpClientFactory.CreateClient(nameof(WebhookService));
                // The stored timeout is clamped to 1–300 seconds, so a stored 0 becomes 1 second.
                client.Timeout = TimeSpan.FromSeconds(Math.Clamp(subscription.TimeoutSeconds, 1, 300));
                using var request = new HttpRequestMessage(HttpMethod.Post, subscription.Url)
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                request.Headers.Add(EventHeader, eventLog.EventType);
                // The HMAC is computed over exactly the string sent as the body, so a receiver
                // must verify against the raw bytes.
                if (!string.IsNullOrEmpty(subscription.Secret))
                    request.Headers.Add(SignatureHeader, "sha256=" + Sign(subscription.Secret, body));
                // Custom headers are added after the built-in ones and without header validation.
                // A name that can't go on the request is silently skipped.
                foreach (var (name, value) in ExtraHeaders(subscription.HeadersJson))
                    request.Headers.TryAddWithoutValidation(name, value);

                using var response = await client.SendAsync(request, cancellationToken);
                // A non-success response is a failed attempt, but its status code is still
                // recorded.
                delivery.HttpStatusCode = (int)response.StatusCode;
                delivery.Status = response.IsSuccessStatusCode ? "Delivered" : "Failed";
                if (!response.IsSuccessStatusCode)
                    delivery.ErrorMessage = $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
            {
                // Cancellation of the caller's token is rethrown. A client timeout, which also
                // raises TaskCanceledException, is recorded as a failed attempt.
                if (cancellationToken.IsCancellationRequested) throw;
                delivery.Status = "Failed";
                // Error text is cut to its first 500 characters.
                delivery.ErrorMessage = ex.Message.Length > 500 ? ex.Message[..500] : ex.Message;
            }
            delivery.DurationMs = watch.Elapsed.TotalMilliseconds;
            // Only added to the context; PublishEventAsync's final SaveChangesAsync writes it.
            _context.WebhookDeliveries.Add(delivery);

            // Updated on every attempt, whether or not it succeeds.
            subscription.LastDeliveryAt = delivery.AttemptedAt;
            if (delivery.Status == "Delivered")
            {
                // One success clears the failure streak and stops further attempts for this event.
                subscription.ConsecutiveFailures = 0;
                return attempt;
            }
            // Counts attempts, not events: one event whose three attempts all fail adds 3.
            subscription.ConsecutiveFailures++;
        }
        return attempts;
    }

    /// <summary>
    /// Entries are trimmed, and blank entries are dropped. Names match without regard to case, and
    /// "*" matches everything. For example, "Order.Created, *" matches any type.
    /// </summary>
    private static bool Subscribes(WebhookSubscription subscription, string eventType) =>
        subscription.EventTypes
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(t => t == "*" || string.Equals(t, eventType, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The key is the secret's UTF-8 bytes, and the result is lowercase hex.
    /// </summary>
    private static string Sign(string secret, string body) =>
        Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(body))).ToLowerInvariant();

    /// <summary>The payload as JSON when it parses, otherwise as a plain string.</summary>
    private static object? ParsePayload(string? payload)
    {
        if (string.IsNullOrWhiteSpace(payload)) return null;
        // Valid JSON is embedded in the body as a JSON value rather than as a quoted string.
        try { return JsonSerializer.Deserialize<JsonElement>(payload); }
        catch (JsonException) { return payload; }
    }

    /// <summary>HeadersJson holds a JSON object of header names and string values.</summary>
    private static IEnumerable<(string Name, string Value)> ExtraHeaders(string? headersJson)
    {
        // Blank or unparsable header JSON yields no extra headers instead of failing the delivery.
        if (string.IsNullOrWhiteSpace(headersJson)) return [];
        try
        {
            return (JsonSerializer.Deserialize<Dictionary<string, string>>(headersJson) ?? new())
                .Select(pair => (pair.Key, pair.Value));
        }
        catch (JsonException) { return []; }
    }

    /// <summary>
    /// Returns the first problem found, or null when the input is acceptable.
    /// </summary>
    private static string? Validate(WebhookSubscriptionCreateDto dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Name)) return "Name is required.";
        // The URL is trimmed before parsing, matching what Apply stores, and only http and https
        // schemes pass.
        if (!Uri.TryCreate(dto.Url?.Trim(), UriKind.Absolute, out var url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
            return "Enter an absolute http or https URL.";
        if (!string.IsNullOrWhiteSpace(dto.HeadersJson))
        {
            try { JsonSerializer.Deserialize<Dictionary<string, string>>(dto.HeadersJson); }
            catch (JsonException) { return "Headers must be a JSON object of names and values."; }
        }
        return null;
    }

    private static void Apply(WebhookSubscription subscription, WebhookSubscriptionCreateDto dto)
    {
        subscription.Name = dto.Name.Trim();
        subscription.Url = dto.Url.Trim();
        // Normalizes the list, so " a, ,b " is stored as "a,b".
        subscription.EventTypes = string.Join(",", dto.EventTypes
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        // On create, a blank secret leaves the subscription without one, so its deliveries carry
        // no signature header.
        if (!string.IsNullOrWhiteSpace(dto.Secret)) subscription.Secret = dto.Secret;
        if (!string.IsNullOrWhiteSpace(dto.HeadersJson)) subscription.HeadersJson = dto.HeadersJson;
        // Stored as given. The retry floor and the timeout clamp are applied only at delivery
        // time.
        subscription.MaxRetries = dto.MaxRetries;
        subscription.TimeoutSeconds = dto.TimeoutSeconds;
    }

    /// <summary>
    /// Secret and HeadersJson are never copied into the DTO.
    /// </summary>
    private static WebhookSubscriptionDto MapToDto(WebhookSubscription s) => new()
    {
        Id = s.Id,
        Name = s.Name,
        Url = s.Url,
        EventTypes = s.EventTypes,
        IsActive = s.IsActive,
        MaxRetries = s.MaxRetries,
        TimeoutSeconds = s.TimeoutSeconds,
        LastDeliveryAt = s.LastDeliveryAt,
        ConsecutiveFailures = s.ConsecutiveFailures
    };

    private static EventLogDto MapToDto(EventLog e, int deliveryCount) => new()
    {
        Id = e.Id,
        EventType = e.EventType,
        EntityType = e.EntityType,
        EntityId = e.EntityId,
        TriggeredByUserId = e.TriggeredByUserId,
        OccurredAt = e.OccurredAt,
        IsDispatched = e.IsDispatched,
        DeliveryCount = deliveryCount
    };

    /// <summary>
    /// Builds a result carrying a not-found error for the named entity, instead of a plain failure
    /// message.
    /// </summary>
    private static OperationResult NotFound(string entity)
    {
        var result = new OperationResult();
        result.AddNotFoundError(entity);
        return result;
    }

    private static OperationResult<T> NotFound<T>(string entity)
    {
        var result = new OperationResult<T>();
        result.AddNotFoundError(entity);
        return result;
    }
}
