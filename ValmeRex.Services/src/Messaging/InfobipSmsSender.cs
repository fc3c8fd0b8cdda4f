using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Messaging;

/// <summary>
/// Bound from Sms:Infobip.
/// </summary>
public sealed class InfobipSmsOptions
{
    /// <summary>The account's API base URL, e.g. https://xxxxx.api.infobip.com.</summary>
    public string BaseUrl { get; set; } = string.Empty;
    public string ApiKey { get; set; } = string.Empty;
}

/// <summary>Infobip SMS: POST /sms/2/text/advanced with "Authorization: App {key}". The first message id is the external id.</summary>
public sealed class InfobipSmsSender(HttpClient http, IOptions<SmsOptions> options) : ISmsSender
{
    private readonly SmsOptions _options = options.Value;

    public string ProviderName => "Infobip";

    public async Task<SmsSendResult> SendAsync(string to, string body, CancellationToken cancellationToken = default)
    {
        var infobip = _options.Infobip;
        // Missing settings fail the send before any HTTP call, like the Twilio sender.
        if (string.IsNullOrWhiteSpace(infobip.BaseUrl) || string.IsNullOrWhiteSpace(infobip.ApiKey))
            return new SmsSendResult(false, Error: "Infobip is not configured (Sms:Infobip:BaseUrl and ApiKey).");
        if (string.IsNullOrWhiteSpace(_options.Sender))
            return new SmsSendResult(false, Error: "Infobip needs Sms:Sender.");

        // Infobip takes the number in international form without the leading "+".
        var payload = new
        {
            messages = new[]
            {
                new
                {
                    destinations = new[] { new { to = to.TrimStart('+') } },
                    from = _options.Sender,
                    text = body
                }
            }
        };

        var url = infobip.BaseUrl.TrimEnd('/') + "/sms/2/text/advanced";
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(payload) };
        request.Headers.Authorization = new AuthenticationHeaderValue("App", infobip.ApiKey);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        using var response = await http.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        var document = SmsHttp.TryParse(text);
        if (!response.IsSuccessStatusCode)
            return new SmsSendResult(false, Error: SmsHttp.Describe(response,
                document?["requestError"]?["serviceException"]?["text"]?.GetValue<string>() ?? text));

        // A message Infobip rejects outright comes back in the REJECTED status group.
        var message = document?["messages"]?[0];
        var group = message?["status"]?["groupName"]?.GetValue<string>();
        if (string.Equals(group, "REJECTED", StringComparison.OrdinalIgnoreCase))
            return new SmsSendResult(false, Error: SmsHttp.Shorten(message?["status"]?["description"]?.GetValue<string>() ?? group));

        return new SmsSendResult(true, ExternalId: message?["messageId"]?.GetValue<string>());
    }
}
