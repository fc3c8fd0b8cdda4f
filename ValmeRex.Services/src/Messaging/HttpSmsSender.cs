using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// Bound from Sms:Http: a generic gateway that takes a JSON POST.
/// </summary>
public sealed class HttpSmsOptions
{
    /// <summary>The absolute URL the message is posted to.</summary>
    public string Url { get; set; } = string.Empty;

    /// <summary>Optional; sent as a Bearer token when set.</summary>
    public string ApiKey { get; set; } = string.Empty;
}

/// <summary>
/// Generic HTTP gateway: POSTs {"to", "from", "text"} as JSON to Sms:Http:Url. Any 2xx counts as
/// sent; an "id" or "messageId" in a JSON reply is the external id.
/// </summary>
public sealed class HttpSmsSender(HttpClient http, IOptions<SmsOptions> options) : ISmsSender
{
    private readonly SmsOptions _options = options.Value;

    public string ProviderName => "Http";

    public async Task<SmsSendResult> SendAsync(string to, string body, CancellationToken cancellationToken = default)
    {
        var gateway = _options.Http;
        if (!Uri.TryCreate(gateway.Url, UriKind.Absolute, out var url))
            return new SmsSendResult(false, Error: "The HTTP SMS gateway is not configured (Sms:Http:Url).");

        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(new { to = "+" + to.TrimStart('+'), from = _options.Sender, text = body })
        };
        if (!string.IsNullOrWhiteSpace(gateway.ApiKey))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", gateway.ApiKey);

        using var response = await http.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        var document = SmsHttp.TryParse(text);
        if (!response.IsSuccessStatusCode)
            return new SmsSendResult(false, Error: SmsHttp.Describe(response, text));

        var id = document is System.Text.Json.Nodes.JsonObject json
            ? (json["id"] ?? json["messageId"])?.ToString()
            : null;
        return new SmsSendResult(true, ExternalId: id);
    }
}
