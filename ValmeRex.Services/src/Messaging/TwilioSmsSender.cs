/*
 * Sends one SMS through Twilio's Messages REST endpoint, reading credentials and the sender from
 * SmsOptions and its Twilio subsection. SendAsync checks configuration first. It returns a failed
 * result without any HTTP call when the account id or token is blank, or when both the sender and
 * the messaging service id are blank. Otherwise it posts a form with HTTP Basic auth, parses the
 * JSON reply and maps it to SmsSendResult. Configuration problems and HTTP error statuses come
 * back as results, not exceptions.
 */
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Messaging;

public sealed class TwilioSmsOptions
{
    /// <summary>API region base URL (include the trailing path if using edge/EU endpoints).</summary>
    public string BaseUrl { get; set; } = "https://api.twilio.com";
    public string AccountSid { get; set; } = string.Empty;
    public string AuthToken { get; set; } = string.Empty;

    /// <summary>Optional Messaging Service. When set, used instead of the From number.</summary>
    public string MessagingServiceSid { get; set; } = string.Empty;
}

/// <summary>Twilio Programmable Messaging: POST /2010-04-01/Accounts/{sid}/Messages (HTTP Basic with the auth token). Response Sid is the external id.</summary>
public sealed class TwilioSmsSender(HttpClient http, IOptions<SmsOptions> options) : ISmsSender
{
    private readonly SmsOptions _options = options.Value;

    public string ProviderName => "Twilio";

    public async Task<SmsSendResult> SendAsync(string to, string body, CancellationToken cancellationToken = default)
    {
        var twilio = _options.Twilio;
        if (string.IsNullOrWhiteSpace(twilio.AccountSid) || string.IsNullOrWhiteSpace(twilio.AuthToken))
            return new SmsSendResult(false, Error: "Twilio is not configured (Sms:Twilio:AccountSid and AuthToken).");
        if (string.IsNullOrWhiteSpace(twilio.MessagingServiceSid) && string.IsNullOrWhiteSpace(_options.Sender))
            return new SmsSendResult(false, Error: "Twilio needs Sms:Sender or Sms:Twilio:MessagingServiceSid.");

        // To gets exactly one leading plus, whether or not the stored number had one. A messaging
        // service id, when set, replaces the From sender.
        var form = new List<KeyValuePair<string, string>>
        {
            new("To", "+" + to.TrimStart('+')),
            new("Body", body),
            string.IsNullOrWhiteSpace(twilio.MessagingServiceSid)
                ? new KeyValuePair<string, string>("From", _options.Sender)
                : new KeyValuePair<string, string>("MessagingServiceSid", twilio.MessagingServiceSid)
        };

        // A trailing slash on BaseUrl is dropped so the path separator is not doubled, and the
        // account id is escaped as a path segment.
        var url = twilio.BaseUrl.TrimEnd('/') + "/2010-04-01/Accounts/" + Uri.EscapeDataString(twilio.AccountSid) + "/Messages.json";
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) };
        request.Headers.Authorization = new AuthenticationHeaderValue(
            "Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(twilio.AccountSid + ":" + twilio.AuthToken)));

        using var response = await http.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        var document = SmsHttp.TryParse(text);
        // On a non-success status the error uses the JSON message field, else the raw body,
        // shortened to 300 characters by Describe.
        if (!response.IsSuccessStatusCode)
            return new SmsSendResult(false, Error: SmsHttp.Describe(response, document?["message"]?.GetValue<string>() ?? text));

        return new SmsSendResult(true, ExternalId: document?["sid"]?.GetValue<string>());
    }
}
