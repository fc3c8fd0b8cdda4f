/*
 * Wraps the Meta Graph API calls used for a clinic's WhatsApp line: sending and marking messages,
 * reading number details, listing and creating templates, fetching media, redeeming the signup
 * code and registering or subscribing. Almost every method hands SendAsync a relative path, an
 * optional bearer token, an optional JSON body and a callback that turns a successful JSON reply
 * into a WhatsAppApiResult. SendAsync builds the versioned URL, sends the request and runs that
 * callback. Otherwise it turns the reply into a failure that records whether retrying might help.
 * Paging and media download pass data out of those callbacks through captured local variables.
 * DownloadMediaAsync also issues its own second request for the binary file.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace ValmeRex.Services.Implementations;

public sealed class MetaWhatsAppClient : IWhatsAppClient
{
    // Meta's error codes that only mean "try again later", never "fix your request".
    // Anything else (a rejected phone number, an expired token, a bad template) will not
    // get better by waiting, so it must not be queued for a retry.
    private static readonly HashSet<string> TransientCodes = new()
    {
        "1", "2", "4", "17", "80007",                       // Unknown / rate limits / throttling
        "130429", "131000", "131056", "133004"              // Throughput, errors, pair rate limit, Hosted unavailable
    };

    private readonly HttpClient _http;
    /// <summary>
    /// Supplies the Graph base URL and version used to build every relative path, plus the app id
    /// and secret needed only by ExchangeCodeAsync.
    /// </summary>
    private readonly WhatsAppOptions _options;
    private readonly ILogger<MetaWhatsAppClient> _logger;

    public MetaWhatsAppClient(HttpClient http, IOptions<WhatsAppOptions> options, ILogger<MetaWhatsAppClient> logger)
    {
        _http = http;
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// The caller's payload is posted unchanged to the phone number's messages edge, so its shape
    /// is entirely the caller's responsibility. The reply is read at messages[0].id.
    /// </summary>
    public Task<WhatsAppApiResult<string>> SendMessageAsync(
        WhatsAppAccess access, JsonObject payload, CancellationToken cancellationToken = default)
        => SendAsync<string>(
            HttpMethod.Post,
            $"{access.PhoneNumberId}/messages",
            access.AccessToken,
            payload,
            json =>
            {
                // The returned wamid is what matches the patient's replies and read/failed
                // receipts back to this message, so a missing one is a genuine failure.
                var wamid = json["messages"]?[0]?["id"]?.GetValue<string>();
                // A 2xx reply without that id is still reported as a non-retryable failure, with
                // no error code and no HTTP status.
                return string.IsNullOrEmpty(wamid)
                    ? WhatsAppApiResult<string>.Fail(null, "Meta accepted the message without returning its ID.", false, null)
                    : WhatsAppApiResult<string>.Ok(wamid);
            },
            cancellationToken);

    // The read receipt is what makes the clinic's ticks go blue on the patient's side.
    public Task<WhatsAppApiResult<bool>> MarkReadAsync(
        WhatsAppAccess access, string messageId, CancellationToken cancellationToken = default)
        => SendAsync<bool>(
            HttpMethod.Post,
            $"{access.PhoneNumberId}/messages",
            access.AccessToken,
            new JsonObject
            {
                ["messaging_product"] = "whatsapp",
                ["status"] = "read",
                ["message_id"] = messageId
            },
            _ => WhatsAppApiResult<bool>.Ok(true),
            cancellationToken);

    /// <summary>
    /// Each requested field is read through Text, so a field missing from the reply, or one that is
    /// not a string, comes back as null rather than failing the call.
    /// </summary>
    public Task<WhatsAppApiResult<WhatsAppPhoneNumberInfo>> GetPhoneNumberAsync(
        WhatsAppAccess access, CancellationToken cancellationToken = default)
        => SendAsync<WhatsAppPhoneNumberInfo>(
            HttpMethod.Get,
            $"{access.PhoneNumberId}?fields=display_phone_number,verified_name,quality_rating,messaging_limit_tier,platform_type",
            access.AccessToken,
            null,
            json => WhatsAppApiResult<WhatsAppPhoneNumberInfo>.Ok(new WhatsAppPhoneNumberInfo
            {
                DisplayPhoneNumber = Text(json, "display_phone_number"),
                VerifiedName = Text(json, "verified_name"),
                QualityRating = Text(json, "quality_rating"),
                MessagingLimitTier = Text(json, "messaging_limit_tier"),
                PlatformType = Text(json, "platform_type")
            }),
            cancellationToken);

    /// <summary>
    /// Collects templates across pages into one list. A failure on any page discards the templates
    /// gathered so far and returns that page's error fields.
    /// </summary>
    public async Task<WhatsAppApiResult<IReadOnlyList<WhatsAppRemoteTemplate>>> ListTemplatesAsync(
        WhatsAppAccess access, CancellationToken cancellationToken = default)
    {
        var templates = new List<WhatsAppRemoteTemplate>();
        // The first request is relative and asks for 100 per page. The loop stops after 20 pages,
        // so at most 2,000 templates are gathered and the result is still Ok.
        string? next = $"{access.BusinessAccountId}/message_templates?fields=id,name,language,status,category,components,rejected_reason&limit=100";

        // Templates are paged; following `paging.next` keeps a clinic with many templates
        // from looking like it has only the first hundred.
        for (var page = 0; next is not null && page < 20; page++)
        {
            // Reset on every page, so a page whose paging object has no next link leaves this null
            // and ends the loop.
            string? following = null;
            // The callback appends into the shared list and records the next link; its own bool
            // result only signals success.
            var result = await SendAsync<bool>(HttpMethod.Get, next, access.AccessToken, null, json =>
            {
                foreach (var item in json["data"]?.AsArray() ?? new JsonArray())
                {
                    if (item is JsonObject template)
                    {
                        templates.Add(ReadTemplate(template));
                    }
                }

                following = Text(json["paging"], "next");
                return WhatsAppApiResult<bool>.Ok(true);
            }, cancellationToken);

            if (!result.Success)
            {
                return WhatsAppApiResult<IReadOnlyList<WhatsAppRemoteTemplate>>.Fail(result.ErrorCode, result.ErrorMessage, result.IsTransient, result.HttpStatus);
            }

            next = following;
        }

        return WhatsAppApiResult<IReadOnlyList<WhatsAppRemoteTemplate>>.Ok(templates);
    }

    /// <summary>
    /// Name and language are copied from the submitted template rather than the reply. Status
    /// defaults to PENDING when the reply has none, and category falls back to the requested one.
    /// </summary>
    public Task<WhatsAppApiResult<WhatsAppRemoteTemplate>> CreateTemplateAsync(
        WhatsAppAccess access, JsonObject template, CancellationToken cancellationToken = default)
        => SendAsync<WhatsAppRemoteTemplate>(
            HttpMethod.Post,
            $"{access.BusinessAccountId}/message_templates",
            access.AccessToken,
            template,
            json => WhatsAppApiResult<WhatsAppRemoteTemplate>.Ok(new WhatsAppRemoteTemplate
            {
                Id = Text(json, "id") ?? string.Empty,
                Name = template["name"]?.GetValue<string>() ?? string.Empty,
                Language = template["language"]?.GetValue<string>() ?? string.Empty,
                Status = Text(json, "status") ?? "PENDING",
                Category = Text(json, "category") ?? template["category"]?.GetValue<string>() ?? string.Empty
            }),
            cancellationToken);

    /// <summary>
    /// Takes two requests: a Graph lookup that turns the media id into a download URL and MIME
    /// type, then a plain GET of that URL for the bytes.
    /// </summary>
    public async Task<WhatsAppApiResult<WhatsAppMediaContent>> DownloadMediaAsync(
        WhatsAppAccess access, string mediaId, CancellationToken cancellationToken = default)
    {
        string? downloadUrl = null;
        string? mimeType = null;

        // The media id is escaped because it becomes the whole path segment after the API version.
        var lookup = await SendAsync<bool>(HttpMethod.Get, Uri.EscapeDataString(mediaId), access.AccessToken, null, json =>
        {
            downloadUrl = Text(json, "url");
            mimeType = Text(json, "mime_type");
            return WhatsAppApiResult<bool>.Ok(downloadUrl is not null);
        }, cancellationToken);

        // A lookup that succeeded but had no url carries no error message, so the fallback text
        // below is what the caller sees.
        if (!lookup.Success || downloadUrl is null)
        {
            return WhatsAppApiResult<WhatsAppMediaContent>.Fail(lookup.ErrorCode, lookup.ErrorMessage ?? "The media file is no longer available.", lookup.IsTransient, lookup.HttpStatus);
        }

        try
        {
            // The media URL is on Meta's host and carries no auth of its own, so the same
            // bearer token is needed here as everywhere else.
            using var request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access.AccessToken);

            // Sent directly rather than through SendAsync, because the reply is binary rather than
            // JSON and the URL is already absolute.
            using var response = await _http.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // Uses the same retry rule as Graph calls: 429 or any 5xx is transient, anything
                // else is not.
                return WhatsAppApiResult<WhatsAppMediaContent>.Fail(null, "The media file could not be downloaded.", IsTransientStatus(response.StatusCode), (int)response.StatusCode);
            }

            var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            // The MIME type reported by the lookup wins, then the response's Content-Type, then a
            // generic binary type.
            return WhatsAppApiResult<WhatsAppMediaContent>.Ok(new WhatsAppMediaContent
            {
                Data = bytes,
                MimeType = mimeType ?? response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream"
            });
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            // A caller-requested cancellation is not caught by the filter above and propagates;
            // network errors and timeouts become a retryable failure.
            _logger.LogWarning(ex, "Downloading WhatsApp media failed.");
            return WhatsAppApiResult<WhatsAppMediaContent>.Fail(null, "WhatsApp could not be reached. Try again later.", true, null);
        }
    }

    /// <summary>
    /// No bearer token is sent; the app id and secret travel in the query string, each escaped
    /// together with the code.
    /// </summary>
    public Task<WhatsAppApiResult<string>> ExchangeCodeAsync(string code, CancellationToken cancellationToken = default)
    {
        // The embedded-signup code can only be redeemed once, for an access token scoped to
        // the WABA the clinic just connected.
        var path = $"oauth/access_token?client_id={Uri.EscapeDataString(_options.AppId)}" +
                   $"&client_secret={Uri.EscapeDataString(_options.AppSecret)}" +
                   $"&code={Uri.EscapeDataString(code)}";

        // Passing null as the token makes SendAsync omit the Authorization header entirely.
        return SendAsync<string>(HttpMethod.Get, path, null, null, json =>
        {
            var token = Text(json, "access_token");
            return string.IsNullOrEmpty(token)
                ? WhatsAppApiResult<string>.Fail(null, "Meta did not return an access token.", false, null)
                : WhatsAppApiResult<string>.Ok(token);
        }, cancellationToken);
    }

    /// <summary>
    /// Posts an empty JSON object; because the body is non-null, SendAsync still sends "{}" with a
    /// JSON content type.
    /// </summary>
    public Task<WhatsAppApiResult<bool>> SubscribeAppAsync(
        WhatsAppAccess access, CancellationToken cancellationToken = default)
        => SendAsync<bool>(
            HttpMethod.Post,
            $"{access.BusinessAccountId}/subscribed_apps",
            access.AccessToken,
            new JsonObject(),
            _ => WhatsAppApiResult<bool>.Ok(true),
            cancellationToken);

    public Task<WhatsAppApiResult<bool>> RegisterPhoneNumberAsync(
        WhatsAppAccess access, string pin, CancellationToken cancellationToken = default)
        => SendAsync<bool>(
            HttpMethod.Post,
            $"{access.PhoneNumberId}/register",
            access.AccessToken,
            new JsonObject
            {
                ["messaging_product"] = "whatsapp",
                // A 2FA PIN: required to register a number, and required before the number
                // can be migrated between WABAs or business managers.
                ["pin"] = pin
            },
            _ => WhatsAppApiResult<bool>.Ok(true),
            cancellationToken);

    /// <summary>
    /// The sync type is forwarded as given, with no check here on which values are accepted.
    /// </summary>
    public Task<WhatsAppApiResult<bool>> RequestAppDataSyncAsync(
        WhatsAppAccess access, string syncType, CancellationToken cancellationToken = default)
        => SendAsync<bool>(
            HttpMethod.Post,
            $"{access.PhoneNumberId}/smb_app_data",
            access.AccessToken,
            new JsonObject
            {
                ["messaging_product"] = "whatsapp",
                ["sync_type"] = syncType
            },
            _ => WhatsAppApiResult<bool>.Ok(true),
            cancellationToken);

    /// <summary>
    /// Failures come back as results rather than exceptions. The read callback runs only for a 2xx
    /// reply whose body parsed as JSON, so callbacks never see an error body.
    /// </summary>
    private async Task<WhatsAppApiResult<T>> SendAsync<T>(
        HttpMethod method,
        string pathOrUrl,
        string? accessToken,
        JsonObject? body,
        Func<JsonNode, WhatsAppApiResult<T>> read,
        CancellationToken cancellationToken)
    {
        // Paging URLs are already absolute, so they are used as given.
        var url = pathOrUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? pathOrUrl
            : $"{_options.GraphApiBaseUrl.TrimEnd('/')}/{_options.GraphApiVersion}/{pathOrUrl}";

        try
        {
            // Built inside the try, so a timeout or connection error anywhere in sending or
            // reading is caught by the filter below.
            using var request = new HttpRequestMessage(method, url);
            if (accessToken is not null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            if (body is not null)
            {
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            }

            using var response = await _http.SendAsync(request, cancellationToken);
            // The body is read whatever the status, because error replies carry the JSON error
            // object that is inspected below.
            var raw = await response.Content.ReadAsStringAsync(cancellationToken);

            JsonNode? json = null;
            try
            {
                // An empty or whitespace body leaves json null, so even a 2xx reply with no body
                // becomes a failure such as "WhatsApp answered with status 200."
                json = string.IsNullOrWhiteSpace(raw) ? null : JsonNode.Parse(raw);
            }
            catch (System.Text.Json.JsonException)
            {
                // A non-JSON body (an HTML error page) is handled as a generic failure below.
            }

            if (response.IsSuccessStatusCode && json is not null)
            {
                return read(json);
            }

            var error = json?["error"];
            // ToString turns a numeric code into text so it can be matched against TransientCodes;
            // for example, code 130429 gives "130429".
            var code = error?["code"]?.ToString();
            // `error_data.details` is the human-readable reason Meta gives for validation
            // failures; the bare `message` alone ("Invalid parameter") is rarely useful.
            var details = Text(error?["error_data"], "details") ?? Text(error, "message") ?? $"WhatsApp answered with status {(int)response.StatusCode}.";
            // Either signal is enough. A 400 carrying code 130429 is transient, while a 400 with a
            // code outside the set is not.
            var transient = IsTransientStatus(response.StatusCode) || (code is not null && TransientCodes.Contains(code));

            return WhatsAppApiResult<T>.Fail(code, details, transient, (int)response.StatusCode);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            _logger.LogWarning(ex, "Calling the WhatsApp Cloud API failed.");
            return WhatsAppApiResult<T>.Fail(null, "WhatsApp could not be reached. Try again later.", true, null);
        }
    }

    /// <summary>
    /// For example, 503 and 429 count as transient, while 404 or 401 do not.
    /// </summary>
    private static bool IsTransientStatus(HttpStatusCode status)
        => status == HttpStatusCode.TooManyRequests || (int)status >= 500;

    /// <summary>
    /// Keeps the text of the last component whose type is BODY, compared ignoring case. A template
    /// without one has a null BodyText.
    /// </summary>
    private static WhatsAppRemoteTemplate ReadTemplate(JsonObject template)
    {
        string? bodyText = null;
        foreach (var component in template["components"]?.AsArray() ?? new JsonArray())
        {
            if (string.Equals(Text(component, "type"), "BODY", StringComparison.OrdinalIgnoreCase))
            {
                bodyText = Text(component, "text");
            }
        }

        return new WhatsAppRemoteTemplate
        {
            Id = Text(template, "id") ?? string.Empty,
            Name = Text(template, "name") ?? string.Empty,
            Language = Text(template, "language") ?? string.Empty,
            Status = Text(template, "status") ?? string.Empty,
            Category = Text(template, "category") ?? string.Empty,
            BodyText = bodyText,
            RejectedReason = Text(template, "rejected_reason")
        };
    }

    /// <summary>
    /// Returns a value only when the node is an object and the property holds a string, so callers
    /// can pass a missing or non-object node, such as an absent paging object, without checking it
    /// first.
    /// </summary>
    private static string? Text(JsonNode? node, string property)
        => node is JsonObject obj && obj[property] is JsonValue value && value.TryGetValue<string>(out var text)
            ? text
            : null;
}
