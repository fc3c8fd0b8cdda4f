// Stands in for Meta's WhatsApp Cloud API on the Graph API (https://graph.facebook.com/{version}) as
// 005's MetaWhatsAppClient calls it: {phone}/messages (send, mark read), {phone} (number details),
// {waba}/message_templates (list, create), {media id} and its download address, oauth/access_token
// (Embedded Signup code exchange), {waba}/subscribed_apps, {phone}/register and {phone}/smb_app_data.
// Everything is kept in memory; numbers, their tokens and signup codes come from a test call
// (POST /_test/whatsapp/numbers). Test calls also post what Meta would: an inbound message, a delivery
// status, a template review, each as a webhook to {CallbackBaseUrl}/webhooks/whatsapp signed with
// X-Hub-Signature-256 (HMAC-SHA256 of the raw body keyed by the app secret).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static ValmeRex.OutsideServices.StandInJson;

namespace ValmeRex.OutsideServices.WhatsApp;

/// <summary>
/// Serves the Graph routes from in-memory maps that one lock guards. A token maps to exactly one
/// business account, and every number, template and media lookup checks that account before it
/// answers, so a token only ever sees its own account's objects. Setup starts with AddNumberAsync,
/// which issues a manual token and a single-use code that ExchangeCode trades for a second token.
/// Sending needs a registered number, and a template message also needs a template that a template
/// status test call has set to APPROVED. The test calls build their webhooks under the lock and
/// post them only after the lock is released.
/// </summary>
public sealed class MetaGraphStandIn
{
    private sealed class PhoneNumber
    {
        public required string Id { get; init; }
        public required string BusinessAccountId { get; init; }
        public required string DisplayPhoneNumber { get; init; }
        public required string VerifiedName { get; init; }
        public string QualityRating { get; set; } = "GREEN";
        public string MessagingLimitTier { get; set; } = "TIER_1K";
        public bool Registered { get; set; }
        public string? Pin { get; set; }
    }

    private sealed record Media(string Id, string BusinessAccountId, byte[] Data, string MimeType);

    private readonly OutsideServicesOptions _options;
    private readonly WebhookSender _sender;
    private readonly object _gate = new();
    private readonly Dictionary<string, PhoneNumber> _numbers = [];
    private readonly Dictionary<string, string> _tokens = [];          // access token -> WABA id
    private readonly Dictionary<string, string> _codes = [];           // signup code -> access token
    private readonly List<(string BusinessAccountId, JsonObject Template)> _templates = [];
    private readonly List<JsonObject> _sent = [];
    private readonly Dictionary<string, string> _received = [];        // inbound message id -> phone number id
    private readonly Dictionary<string, Media> _media = [];

    public MetaGraphStandIn(OutsideServicesOptions options, WebhookSender sender)
    {
        _options = options;
        _sender = sender;
    }

    /// <summary>Copies of the messages sent through the API so far.</summary>
    public IReadOnlyList<JsonObject> SentMessages
    {
        get { lock (_gate) return _sent.Select(m => (JsonObject)m.DeepClone()).ToList(); }
    }

    public void Map(IEndpointRouteBuilder app)
    {
        app.MapGet("/{version}/oauth/access_token", ExchangeCode);
        app.MapGet("/{version}/{id}", GetObject);
        app.MapPost("/{version}/{id}/messages", SendMessageAsync);
        app.MapGet("/{version}/{id}/message_templates", ListTemplates);
        app.MapPost("/{version}/{id}/message_templates", CreateTemplateAsync);
        app.MapPost("/{version}/{id}/subscribed_apps", SubscribeApp);
        app.MapPost("/{version}/{id}/register", RegisterAsync);
        app.MapPost("/{version}/{id}/smb_app_data", RequestAppDataAsync);
        app.MapGet("/_media/whatsapp/{id}", DownloadMedia);

        var test = app.MapGroup("/_test/whatsapp");
        test.MapPost("/numbers", AddNumberAsync);
        test.MapPost("/inbound", InboundAsync);
        test.MapPost("/messages/{id}/status", MessageStatusAsync);
        test.MapPost("/templates/{id}/status", TemplateStatusAsync);
        test.MapGet("/messages", () => Results.Json(SentMessages));
    }

    // ------------------------------------------------------------------ Graph API

    private static bool IsVersion(string version)
        => version.Length > 1 && version[0] == 'v' && version[1..].Split('.') is [var major, var minor]
           && major.All(char.IsAsciiDigit) && minor.All(char.IsAsciiDigit) && major.Length > 0 && minor.Length > 0;

    private static IResult GraphError(int status, int code, string message, string? details = null, string type = "OAuthException")
    {
        var error = new JsonObject
        {
            ["message"] = message,
            ["type"] = type,
            ["code"] = code,
            ["fbtrace_id"] = NewId("A", 23)
        };
        if (details is not null)
            error["error_data"] = new JsonObject { ["messaging_product"] = "whatsapp", ["details"] = details };
        return Json(new JsonObject { ["error"] = error }, status);
    }

    private static IResult NoSuchObject(string id, string method)
        => GraphError(400, 100, $"Unsupported {method} request. Object with ID '{id}' does not exist, cannot be loaded due to missing permissions, or does not support this operation.", type: "GraphMethodException");

    /// <summary>The WABA the bearer token grants, or null with the error to answer.</summary>
    private string? TokenAccount(HttpRequest request, out IResult? error)
    {
        var auth = request.Headers.Authorization.ToString();
        var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : string.Empty;
        if (_tokens.TryGetValue(token, out var account))
        {
            error = null;
            return account;
        }
        error = GraphError(401, 190, "Invalid OAuth access token - Cannot parse access token");
        return null;
    }

    /// <summary>The phone number the token may act for, or null with the error to answer.</summary>
    private PhoneNumber? Number(HttpRequest request, string id, string method, out IResult? error)
    {
        var account = TokenAccount(request, out error);
        if (account is null)
            return null;
        if (_numbers.TryGetValue(id, out var number) && number.BusinessAccountId == account)
            return number;
        error = NoSuchObject(id, method);
        return null;
    }

    /// <summary>The WABA the token may act for, or null with the error to answer.</summary>
    private string? Account(HttpRequest request, string id, string method, out IResult? error)
    {
        var account = TokenAccount(request, out error);
        if (account is null)
            return null;
        if (account == id)
            return account;
        error = NoSuchObject(id, method);
        return null;
    }

    private static async Task<JsonObject?> BodyAsync(HttpRequest request)
    {
        try
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private IResult ExchangeCode(string version, string? client_id, string? client_secret, string? code)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        lock (_gate)
        {
            // Each check is skipped when its option is empty, so any client id or secret then
            // passes; Meta always validates both.
            if ((_options.WhatsAppAppId.Length > 0 && client_id != _options.WhatsAppAppId)
                || (_options.WhatsAppAppSecret.Length > 0 && client_secret != _options.WhatsAppAppSecret))
                return GraphError(400, 1, "Error validating client secret.");
            if (code is null || !_codes.Remove(code, out var token))
                return GraphError(400, 100, "Invalid verification code format.");
            return Json(new JsonObject { ["access_token"] = token, ["token_type"] = "bearer" });
        }
    }

    private IResult GetObject(HttpRequest request, string version, string id, string? fields)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        lock (_gate)
        {
            if (_media.TryGetValue(id, out var media))
            {
                if (Account(request, media.BusinessAccountId, "get", out var mediaError) is null)
                    return mediaError!;
                return Json(new JsonObject
                {
                    ["messaging_product"] = "whatsapp",
                    ["url"] = $"{SelfBase(request)}/_media/whatsapp/{Uri.EscapeDataString(id)}",
                    ["mime_type"] = media.MimeType,
                    ["sha256"] = Convert.ToHexString(SHA256.HashData(media.Data)).ToLowerInvariant(),
                    ["file_size"] = media.Data.Length,
                    ["id"] = id
                });
            }

            if (Number(request, id, "get", out var error) is not { } number)
                return error!;
            // Quality rating, limit tier and verification status come from fixed defaults that
            // nothing here changes, and platform_type only follows the Registered flag; Meta
            // reports the number's real state.
            var all = new JsonObject
            {
                ["display_phone_number"] = number.DisplayPhoneNumber,
                ["verified_name"] = number.VerifiedName,
                ["quality_rating"] = number.QualityRating,
                ["messaging_limit_tier"] = number.MessagingLimitTier,
                ["platform_type"] = number.Registered ? "CLOUD_API" : "NOT_APPLICABLE",
                ["code_verification_status"] = "VERIFIED"
            };
            var wanted = (fields ?? "display_phone_number,verified_name,quality_rating").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var reply = new JsonObject();
            foreach (var field in wanted)
            {
                if (all.ContainsKey(field))
                    reply[field] = all[field]!.DeepClone();
            }
            reply["id"] = number.Id;
            return Json(reply);
        }
    }

    private IResult DownloadMedia(HttpRequest request, string id)
    {
        lock (_gate)
        {
            if (!_media.TryGetValue(id, out var media))
                return Results.NotFound();
            if (Account(request, media.BusinessAccountId, "get", out var error) is null)
                return error!;
            return Results.File(media.Data, media.MimeType);
        }
    }

    private async Task<IResult> SendMessageAsync(HttpRequest request, string version, string id)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        var body = await BodyAsync(request);
        lock (_gate)
        {
            if (Number(request, id, "post", out var error) is not { } number)
                return error!;
            if (body is null)
                return GraphError(400, 100, "Invalid parameter", "The request body is not valid JSON.");
            if ((string?)body["messaging_product"] != "whatsapp")
                return GraphError(400, 100, "Invalid parameter", "The parameter messaging_product is required.");
            if (!number.Registered)
                return GraphError(400, 133010, "Account not registered", "The phone number is not registered on the Cloud API.");

            // A read receipt for a message this number received.
            if ((string?)body["status"] == "read")
            {
                var messageId = (string?)body["message_id"];
                if (messageId is null || !_received.TryGetValue(messageId, out var receivedOn) || receivedOn != number.Id)
                    return GraphError(400, 100, "Invalid parameter", $"Message with ID {messageId} was not found.");
                return Json(new JsonObject { ["success"] = true });
            }

            var to = (string?)body["to"];
            var recipient = (string?)body["recipient"];
            if (string.IsNullOrWhiteSpace(to) == string.IsNullOrWhiteSpace(recipient))
                return GraphError(400, 100, "Invalid parameter", "Exactly one of the parameters to or recipient is required.");
            // No 24-hour customer service window is checked, so a free-form text to someone who
            // never wrote in is accepted; Meta refuses such messages outside the window and
            // requires a template.
            var type = (string?)body["type"] ?? "text";
            string category = "service";
            if (type == "text" && (string?)body["text"]?["body"] is not { Length: > 0 })
                return GraphError(400, 100, "Invalid parameter", "The parameter text['body'] is required.");
            if (type == "template")
            {
                var name = (string?)body["template"]?["name"];
                var language = (string?)body["template"]?["language"]?["code"];
                var template = _templates.FirstOrDefault(t => t.BusinessAccountId == number.BusinessAccountId
                    && (string?)t.Template["name"] == name && (string?)t.Template["language"] == language).Template;
                if (template is null || (string?)template["status"] != "APPROVED")
                    return GraphError(404, 132001, "Template name does not exist in the translation",
                        $"template name ({name}) does not exist in {language}");
                category = ((string?)template["category"] ?? "utility").ToLowerInvariant();
            }

            var wamid = "wamid." + System.Buffers.Text.Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(30));
            // The message stays "accepted" until a status test call changes it; Meta posts sent
            // and delivered statuses on its own.
            _sent.Add(new JsonObject
            {
                ["id"] = wamid,
                ["phone_number_id"] = number.Id,
                ["to"] = to,
                ["recipient"] = recipient,
                ["type"] = type,
                ["category"] = category,
                ["status"] = "accepted",
                ["timestamp"] = Now,
                ["payload"] = body.DeepClone()
            });

            var contact = new JsonObject { ["input"] = to ?? recipient };
            if (to is not null)
                contact["wa_id"] = new string(to.Where(char.IsAsciiDigit).ToArray());
            else
                contact["user_id"] = recipient;
            var sent = new JsonObject { ["id"] = wamid };
            if (type == "template")
                sent["message_status"] = "accepted";
            return Json(new JsonObject
            {
                ["messaging_product"] = "whatsapp",
                ["contacts"] = new JsonArray(contact),
                ["messages"] = new JsonArray(sent)
            });
        }
    }

    private IResult ListTemplates(HttpRequest request, string version, string id, int? limit, int? after)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        lock (_gate)
        {
            if (Account(request, id, "get", out var error) is null)
                return error!;
            var all = _templates.Where(t => t.BusinessAccountId == id).Select(t => t.Template).ToList();
            var size = Math.Clamp(limit ?? 25, 1, 1000);
            // The after cursor is a plain offset into this account's list: limit 25 with after 25
            // gives items 25 to 49. Meta's cursors are opaque strings.
            var start = Math.Max(after ?? 0, 0);
            var page = all.Skip(start).Take(size).Select(t => (JsonNode)t.DeepClone()).ToArray();
            var reply = new JsonObject { ["data"] = new JsonArray(page) };
            if (start + size < all.Count)
            {
                // A relative address: the caller puts its own Graph base and version in front.
                var query = request.Query.Where(q => q.Key is not ("after" or "limit"))
                    .Select(q => $"{q.Key}={Uri.EscapeDataString(q.Value.ToString())}");
                reply["paging"] = new JsonObject
                {
                    ["cursors"] = new JsonObject { ["after"] = (start + size).ToString() },
                    ["next"] = $"{id}/message_templates?{string.Join("&", query.Append($"limit={size}").Append($"after={start + size}"))}"
                };
            }
            return Json(reply);
        }
    }

    private async Task<IResult> CreateTemplateAsync(HttpRequest request, string version, string id)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        var body = await BodyAsync(request);
        lock (_gate)
        {
            if (Account(request, id, "post", out var error) is null)
                return error!;
            var name = (string?)body?["name"];
            var language = (string?)body?["language"];
            var category = ((string?)body?["category"])?.ToUpperInvariant();
            if (name is null || name.Length == 0 || name.Length > 512 || !name.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == '_'))
                return GraphError(400, 100, "Invalid parameter", "The template name may only contain lowercase letters, digits and underscores.");
            if (string.IsNullOrWhiteSpace(language))
                return GraphError(400, 100, "Invalid parameter", "The parameter language is required.");
            if (category is not ("MARKETING" or "UTILITY" or "AUTHENTICATION"))
                return GraphError(400, 100, "Invalid parameter", "Category must be MARKETING, UTILITY or AUTHENTICATION.");
            if (body!["components"] is not JsonArray components || !components.Any(c => ((string?)c?["type"])?.ToUpperInvariant() == "BODY"))
                return GraphError(400, 100, "Invalid parameter", "A template needs a BODY component.");
            if (_templates.Any(t => t.BusinessAccountId == id && (string?)t.Template["name"] == name && (string?)t.Template["language"] == language))
                return GraphError(400, 100, "Invalid parameter", $"Content in this language already exists for the template {name}.");

            // A new template stays PENDING until TemplateStatusAsync is called; Meta reviews
            // templates on its own.
            var template = new JsonObject
            {
                ["id"] = NewNumericId(),
                ["name"] = name,
                ["language"] = language,
                ["status"] = "PENDING",
                ["category"] = category,
                ["components"] = components.DeepClone()
            };
            _templates.Add((id, template));
            return Json(new JsonObject { ["id"] = template["id"]!.DeepClone(), ["status"] = "PENDING", ["category"] = category });
        }
    }

    private IResult SubscribeApp(HttpRequest request, string version, string id)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        lock (_gate)
        {
            // The body is ignored and nothing is recorded, and PostAsync posts webhooks whether or
            // not any app subscribed; Meta delivers them only to subscribed apps.
            return Account(request, id, "post", out var error) is null ? error! : Json(new JsonObject { ["success"] = true });
        }
    }

    private async Task<IResult> RegisterAsync(HttpRequest request, string version, string id)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        var body = await BodyAsync(request);
        lock (_gate)
        {
            if (Number(request, id, "post", out var error) is not { } number)
                return error!;
            var pin = (string?)body?["pin"];
            if ((string?)body?["messaging_product"] != "whatsapp" || pin is not { Length: 6 } || !pin.All(char.IsAsciiDigit))
                return GraphError(400, 100, "Invalid parameter", "messaging_product whatsapp and a six-digit pin are required.");
            if (number.Pin is not null && number.Pin != pin)
                return GraphError(400, 133005, "Two step verification PIN Mismatch", "The PIN does not match the one set for this number.");
            number.Pin = pin;
            number.Registered = true;
            return Json(new JsonObject { ["success"] = true });
        }
    }

    private async Task<IResult> RequestAppDataAsync(HttpRequest request, string version, string id)
    {
        if (!IsVersion(version))
            return Results.NotFound();
        var body = await BodyAsync(request);
        lock (_gate)
        {
            if (Number(request, id, "post", out var error) is null)
                return error!;
            if ((string?)body?["sync_type"] is not ("smb_app_state_sync" or "history"))
                return GraphError(400, 100, "Invalid parameter", "sync_type must be smb_app_state_sync or history.");
            // Only a request id comes back, and no sync data or webhook follows; Meta delivers the
            // requested app state or history through webhooks.
            return Json(new JsonObject { ["messaging_product"] = "whatsapp", ["request_id"] = NewId(string.Empty, 20) });
        }
    }

    // ------------------------------------------------------------------ test calls

    /// <summary>
    /// A WhatsApp Business account with one phone number, as Meta would create it: answers the ids, an
    /// access token for manual connection and a single-use Embedded Signup code. Body (all optional):
    /// displayPhoneNumber, verifiedName, registered (default true).
    /// </summary>
    private async Task<IResult> AddNumberAsync(HttpRequest request)
    {
        var body = await BodyAsync(request) ?? new JsonObject();
        lock (_gate)
        {
            var number = new PhoneNumber
            {
                Id = NewNumericId(),
                BusinessAccountId = NewNumericId(),
                DisplayPhoneNumber = (string?)body["displayPhoneNumber"] ?? "+20 10 " + NewNumericId(8),
                VerifiedName = (string?)body["verifiedName"] ?? "ValmeRex Clinic",
                Registered = body["registered"] is not JsonValue registered || registered.GetValue<bool>()
            };
            _numbers[number.Id] = number;
            var token = "EAA" + NewId(string.Empty, 180);
            var signupToken = "EAA" + NewId(string.Empty, 180);
            _tokens[token] = number.BusinessAccountId;
            _tokens[signupToken] = number.BusinessAccountId;
            var code = NewId("AQ", 120);
            _codes[code] = signupToken;
            return Results.Json(new
            {
                phoneNumberId = number.Id,
                businessAccountId = number.BusinessAccountId,
                displayPhoneNumber = number.DisplayPhoneNumber,
                verifiedName = number.VerifiedName,
                accessToken = token,
                code
            });
        }
    }

    /// <summary>
    /// A customer writes to a number. Body: phoneNumberId, from (digits), name, and either text, or
    /// type (image, document, audio, video, sticker) with mediaBase64, mimeType, caption, fileName;
    /// replyToId optional.
    /// </summary>
    private async Task<IResult> InboundAsync(HttpRequest request)
    {
        var body = await BodyAsync(request);
        JsonObject value;
        string account;
        string messageId;
        string? mediaId = null;
        lock (_gate)
        {
            if (body is null || (string?)body["phoneNumberId"] is not { } phoneId || !_numbers.TryGetValue(phoneId, out var number))
                return Results.BadRequest(new { error = "phoneNumberId must name a number created with /_test/whatsapp/numbers." });
            if ((string?)body["from"] is not { Length: > 0 } from)
                return Results.BadRequest(new { error = "from is required." });

            account = number.BusinessAccountId;
            messageId = "wamid." + System.Buffers.Text.Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(30));
            var type = (string?)body["type"] ?? "text";
            var message = new JsonObject
            {
                ["from"] = from,
                ["id"] = messageId,
                ["timestamp"] = Now.ToString(),
                ["type"] = type
            };
            if (type == "text")
            {
                message["text"] = new JsonObject { ["body"] = (string?)body["text"] ?? string.Empty };
            }
            else
            {
                var data = (string?)body["mediaBase64"] is { } base64 ? Convert.FromBase64String(base64) : [];
                var mimeType = (string?)body["mimeType"] ?? "application/octet-stream";
                mediaId = NewNumericId(16);
                _media[mediaId] = new Media(mediaId, account, data, mimeType);
                var payload = new JsonObject
                {
                    ["id"] = mediaId,
                    ["mime_type"] = mimeType,
                    ["sha256"] = Convert.ToBase64String(SHA256.HashData(data))
                };
                if ((string?)body["caption"] is { } caption)
                    payload["caption"] = caption;
                if ((string?)body["fileName"] is { } fileName)
                    payload["filename"] = fileName;
                message[type] = payload;
            }
            if ((string?)body["replyToId"] is { } replyTo)
                message["context"] = new JsonObject { ["from"] = number.DisplayPhoneNumber, ["id"] = replyTo };
            _received[messageId] = number.Id;

            value = new JsonObject
            {
                ["messaging_product"] = "whatsapp",
                ["metadata"] = Metadata(number),
                ["contacts"] = new JsonArray(new JsonObject
                {
                    ["profile"] = new JsonObject { ["name"] = (string?)body["name"] ?? from },
                    ["wa_id"] = from
                }),
                ["messages"] = new JsonArray(message)
            };
        }

        var delivery = await PostAsync(account, "messages", value);
        return Results.Json(new { messageId, mediaId, delivery });
    }

    /// <summary>
    /// Meta reports a sent message's progress. Body: status (sent, delivered, read, failed) and, for
    /// failed, errorCode and errorMessage.
    /// </summary>
    private async Task<IResult> MessageStatusAsync(HttpRequest request, string id)
    {
        var body = await BodyAsync(request) ?? new JsonObject();
        JsonObject value;
        string account;
        lock (_gate)
        {
            var message = _sent.FirstOrDefault(m => (string?)m["id"] == id);
            if (message is null)
                return Results.NotFound(new { error = $"No sent message {id}." });
            var status = (string?)body["status"];
            if (status is not ("sent" or "delivered" or "read" or "failed"))
                return Results.BadRequest(new { error = "status must be sent, delivered, read or failed." });
            message["status"] = status;
            var number = _numbers[(string)message["phone_number_id"]!];
            account = number.BusinessAccountId;

            var category = (string)message["category"]!;
            var update = new JsonObject
            {
                ["id"] = id,
                ["status"] = status,
                ["timestamp"] = Now.ToString(),
                ["recipient_id"] = message["to"]?.DeepClone(),
                ["pricing"] = new JsonObject { ["billable"] = status != "failed", ["pricing_model"] = "PMP", ["category"] = category }
            };
            if (message["recipient"] is { } recipient)
                update["recipient_user_id"] = recipient.DeepClone();
            if (status == "failed")
            {
                update["errors"] = new JsonArray(new JsonObject
                {
                    ["code"] = (int?)body["errorCode"] ?? 131026,
                    ["title"] = (string?)body["errorMessage"] ?? "Message undeliverable",
                    ["message"] = (string?)body["errorMessage"] ?? "Message undeliverable",
                    ["error_data"] = new JsonObject { ["details"] = (string?)body["errorMessage"] ?? "Message undeliverable" }
                });
            }
            value = new JsonObject
            {
                ["messaging_product"] = "whatsapp",
                ["metadata"] = Metadata(number),
                ["statuses"] = new JsonArray(update)
            };
        }

        var delivery = await PostAsync(account, "messages", value);
        return Results.Json(new { delivery });
    }

    /// <summary>Meta's review of a template. Body: status (APPROVED, REJECTED, PAUSED, DISABLED), reason.</summary>
    private async Task<IResult> TemplateStatusAsync(HttpRequest request, string id)
    {
        var body = await BodyAsync(request) ?? new JsonObject();
        JsonObject value;
        string account;
        lock (_gate)
        {
            var (owner, template) = _templates.FirstOrDefault(t => (string?)t.Template["id"] == id);
            if (template is null)
                return Results.NotFound(new { error = $"No template {id}." });
            var status = ((string?)body["status"])?.ToUpperInvariant();
            if (status is not ("APPROVED" or "REJECTED" or "PAUSED" or "DISABLED"))
                return Results.BadRequest(new { error = "status must be APPROVED, REJECTED, PAUSED or DISABLED." });
            var reason = (string?)body["reason"] ?? (status == "REJECTED" ? "INVALID_FORMAT" : "NONE");
            template["status"] = status;
            template["rejected_reason"] = status == "REJECTED" ? reason : "NONE";
            account = owner;
            value = new JsonObject
            {
                ["event"] = status,
                ["message_template_id"] = long.Parse(id),
                ["message_template_name"] = template["name"]!.DeepClone(),
                ["message_template_language"] = template["language"]!.DeepClone(),
                ["reason"] = reason
            };
        }

        var delivery = await PostAsync(account, "message_template_status_update", value);
        return Results.Json(new { delivery });
    }

    private static JsonObject Metadata(PhoneNumber number) => new()
    {
        ["display_phone_number"] = new string(number.DisplayPhoneNumber.Where(char.IsAsciiDigit).ToArray()),
        ["phone_number_id"] = number.Id
    };

    private Task<WebhookDelivery> PostAsync(string businessAccountId, string field, JsonObject value)
    {
        var notification = new JsonObject
        {
            ["object"] = "whatsapp_business_account",
            ["entry"] = new JsonArray(new JsonObject
            {
                ["id"] = businessAccountId,
                ["changes"] = new JsonArray(new JsonObject { ["value"] = value, ["field"] = field })
            })
        };
        var url = string.IsNullOrWhiteSpace(_options.CallbackBaseUrl) ? null : _options.CallbackBaseUrl.TrimEnd('/') + "/webhooks/whatsapp";
        return _sender.SendAsync("whatsapp:" + field, url, notification.ToJsonString(), body =>
        [
            KeyValuePair.Create("X-Hub-Signature-256", "sha256=" + Convert.ToHexString(HMACSHA256.HashData(
                Encoding.UTF8.GetBytes(_options.WhatsAppAppSecret), Encoding.UTF8.GetBytes(body))).ToLowerInvariant())
        ]);
    }
}
