// Stand-in for the vendors' webhook delivery: posts the signed callbacks to the ValmeRex server, one
// at a time in the order they were raised, and keeps a log of every delivery.
using System.Text;

namespace ValmeRex.OutsideServices;

/// <summary>One callback posted (or skipped) by the stand-in.</summary>
public sealed record WebhookDelivery(string Kind, string Url, int? StatusCode, string? Response, string? Error, DateTime At);

/// <summary>
/// Posts callbacks in strict order. A caller may await its own delivery (the test calls do) or
/// leave it running (what follows an API call, as the vendors do); <see cref="WhenIdleAsync"/>
/// waits for all raised so far.
/// </summary>
public sealed class WebhookSender
{
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(100) };
    private readonly object _lock = new();
    private readonly List<WebhookDelivery> _log = [];
    private Task _tail = Task.CompletedTask;

    public IReadOnlyList<WebhookDelivery> Deliveries
    {
        get { lock (_lock) return _log.ToList(); }
    }

    /// <summary>
    /// Queues a JSON post to <paramref name="url"/>. <paramref name="headers"/> is called just
    /// before sending, so signatures carry the sending time.
    /// </summary>
    public Task<WebhookDelivery> SendAsync(string kind, string? url, string body, Func<string, IEnumerable<KeyValuePair<string, string>>> headers)
    {
        lock (_lock)
        {
            var next = _tail.ContinueWith(_ => PostAsync(kind, url, body, headers), TaskScheduler.Default).Unwrap();
            _tail = next;
            return next;
        }
    }

    public Task WhenIdleAsync()
    {
        lock (_lock) return _tail;
    }

    private async Task<WebhookDelivery> PostAsync(string kind, string? url, string body, Func<string, IEnumerable<KeyValuePair<string, string>>> headers)
    {
        WebhookDelivery delivery;
        if (string.IsNullOrWhiteSpace(url))
        {
            delivery = new WebhookDelivery(kind, string.Empty, null, null, "No callback address is configured.", DateTime.UtcNow);
        }
        else
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                foreach (var header in headers(body))
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = await _http.SendAsync(request);
                var text = await response.Content.ReadAsStringAsync();
                delivery = new WebhookDelivery(kind, url, (int)response.StatusCode, text, null, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                delivery = new WebhookDelivery(kind, url, null, null, ex.Message, DateTime.UtcNow);
            }
        }

        lock (_lock) _log.Add(delivery);
        return delivery;
    }
}
