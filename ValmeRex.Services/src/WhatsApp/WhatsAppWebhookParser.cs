/*
 * Turns webhook request bodies into typed records in two stages. SplitChanges checks the top-level
 * object kind and yields each change with its field, account id, phone number id, and its value
 * serialized back to JSON. Each Read method then takes one such value string and extracts
 * messages, statuses, echoes, history, synced contacts or an account event. All reads go through
 * Parse, Items and Text. These return null or empty for malformed JSON, missing properties,
 * non-array nodes and non-string values, so partial payloads give partial results instead of
 * exceptions. ReadMessage builds the incoming, echoed and history messages alike.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using ValmeRex.Data.Models;

namespace ValmeRex.Services.WhatsApp;

/// <summary>Extracts normalized values from official Meta webhook JSON.</summary>
public static class WhatsAppWebhookParser
{
    public static IReadOnlyList<WhatsAppWebhookChange> SplitChanges(string body)
    {
        var result = new List<WhatsAppWebhookChange>();
        // Unparseable bodies and bodies whose "object" is not the expected account kind both give
        // an empty list.
        if (Parse(body) is not JsonObject root || Text(root, "object") != "whatsapp_business_account")
            return result;

        foreach (JsonObject entry in Items(root["entry"]))
        {
            string? wabaId = Text(entry, "id");
            foreach (JsonObject change in Items(entry["changes"]))
            {
                string? field = Text(change, "field");
                // A change without a field name or without an object value is skipped. A missing
                // metadata block just leaves the phone number id null.
                if (string.IsNullOrEmpty(field) || change["value"] is not JsonObject value) continue;
                // The value is serialized back to a string so the matching Read method can parse
                // each change on its own.
                result.Add(new WhatsAppWebhookChange(field, wabaId, Text(value["metadata"], "phone_number_id"),
                    value.ToJsonString()));
            }
        }
        return result;
    }

    public static IReadOnlyList<WhatsAppIncomingMessage> ReadMessages(string valueJson)
    {
        if (Parse(valueJson) is not JsonObject value) return [];
        // Materialized once because the contacts are searched again for every message.
        var contacts = Items(value["contacts"]).ToList();
        var messages = new List<WhatsAppIncomingMessage>();

        foreach (JsonObject item in Items(value["messages"]))
        {
            string? from = Text(item, "from");
            string? fromUserId = Text(item, "from_user_id");
            // Takes the first contact whose wa_id matches "from" or whose user_id matches
            // "from_user_id". If none matches and there is exactly one contact, that contact is
            // used. With two contacts and no match, the contact is null and the name fields stay
            // null.
            JsonObject? contact = contacts.FirstOrDefault(c =>
                    (from is not null && Text(c, "wa_id") == from) ||
                    (fromUserId is not null && Text(c, "user_id") == fromUserId))
                ?? (contacts.Count == 1 ? contacts[0] : null);
            // The message's own sender fields win over the contact's. The username is read from
            // the profile first and then from the contact itself. Incoming messages are never
            // marked as from the business.
            if (ReadMessage(item, false, from ?? Text(contact, "wa_id"), fromUserId ?? Text(contact, "user_id"),
                    Text(contact?["profile"], "name"),
                    Text(contact?["profile"], "username") ?? Text(contact, "username")) is { } message)
                messages.Add(message);
        }

        return messages;
    }

    public static IReadOnlyList<WhatsAppStatusUpdate> ReadStatuses(string valueJson)
    {
        if (Parse(valueJson) is not JsonObject value) return [];
        var statuses = new List<WhatsAppStatusUpdate>();

        foreach (JsonObject item in Items(value["statuses"]))
        {
            string? messageId = Text(item, "id");
            // A status without a message id cannot be matched to a message, so it is dropped.
            if (string.IsNullOrEmpty(messageId)) continue;
            // Only the first error of a status is kept.
            JsonObject? error = Items(item["errors"]).FirstOrDefault();
            // Status is lowercased, and a missing status becomes an empty string. Billable is set
            // only when pricing.billable can be read as a bool, and stays null otherwise.
            // ErrorCode uses ToString, so a numeric code is kept, which Text would turn into null.
            // ErrorMessage prefers error_data.details, then message, then title.
            statuses.Add(new WhatsAppStatusUpdate
            {
                MessageId = messageId,
                Status = (Text(item, "status") ?? string.Empty).ToLowerInvariant(),
                Timestamp = Timestamp(item),
                RecipientPhone = Text(item, "recipient_id"),
                RecipientUserId = Text(item, "recipient_user_id"),
                PricingCategory = Text(item["pricing"], "category"),
                Billable = item["pricing"]?["billable"] is JsonValue billable && billable.TryGetValue<bool>(out bool isBillable)
                    ? isBillable
                    : null,
                ErrorCode = error?["code"]?.ToString(),
                ErrorMessage = Text(error?["error_data"], "details") ?? Text(error, "message") ?? Text(error, "title")
            });
        }

        return statuses;
    }

    /// <summary>Message actions Meta mirrors onto a business number.</summary>
    public static IReadOnlyList<WhatsAppIncomingMessage> ReadEchoes(string valueJson)
    {
        if (Parse(valueJson) is not JsonObject value) return [];
        // Echoes are marked as from the business, and the customer is taken from the "to" fields
        // with no profile names. Entries that ReadMessage rejects become null and are removed by
        // OfType.
        return Items(value["message_echoes"])
            .Select(echo => ReadMessage(echo, true, Text(echo, "to"), Text(echo, "to_user_id"), null, null))
            .OfType<WhatsAppIncomingMessage>()
            .ToList();
    }

    public static IReadOnlyList<WhatsAppIncomingMessage> ReadHistory(string valueJson)
    {
        if (Parse(valueJson) is not JsonObject value) return [];
        var messages = new List<WhatsAppIncomingMessage>();
        foreach (JsonObject batch in Items(value["history"]))
            foreach (JsonObject thread in Items(batch["threads"]))
            {
                string? customer = Text(thread, "id");
                foreach (JsonObject message in Items(thread["messages"]))
                {
                    string? from = Text(message, "from");
                    // The thread id identifies the customer, and a sender different from it means
                    // the business. For thread "A" with from "B", fromBusiness is true and the
                    // customer is "A". If either id is missing, the message counts as from the
                    // customer, and the customer falls back to the sender.
                    bool fromBusiness = customer is not null && from is not null && from != customer;
                    if (ReadMessage(message, fromBusiness, customer ?? from, null, null, null) is { } parsed)
                        messages.Add(parsed);
                }
            }
        return messages;
    }

    public static IReadOnlyList<WhatsAppSyncedContact> ReadSyncedContacts(string valueJson)
    {
        if (Parse(valueJson) is not JsonObject value) return [];
        // Only entries of type "contact" that have a non-empty phone number are kept. The action
        // defaults to "add", and the name falls back from full_name to first_name.
        return Items(value["state_sync"])
            .Where(item => Text(item, "type") == "contact")
            .Select(item => (Contact: item["contact"], Action: Text(item, "action") ?? "add"))
            .Where(item => Text(item.Contact, "phone_number") is { Length: > 0 })
            .Select(item => new WhatsAppSyncedContact(
                Text(item.Contact, "phone_number")!,
                Text(item.Contact, "full_name") ?? Text(item.Contact, "first_name"),
                item.Action))
            .ToList();
    }

    public static WhatsAppAccountEvent ReadAccountEvent(string valueJson)
    {
        // Always returns an event. Malformed JSON gives one with every field null. TemplateId uses
        // ToString, so a numeric id is accepted.
        var value = Parse(valueJson) as JsonObject;
        return new WhatsAppAccountEvent
        {
            Event = Text(value, "event"),
            CurrentLimit = Text(value, "current_limit"),
            TemplateName = Text(value, "message_template_name"),
            TemplateLanguage = Text(value, "message_template_language"),
            TemplateId = value?["message_template_id"]?.ToString(),
            Reason = Text(value, "reason")
        };
    }

    private static WhatsAppIncomingMessage? ReadMessage(
        JsonObject message, bool fromBusiness, string? customerPhone,
        string? customerUserId, string? profileName, string? username)
    {
        string? id = Text(message, "id");
        // A message without an id gives null, and every caller drops it.
        if (string.IsNullOrEmpty(id)) return null;
        string type = Text(message, "type") ?? "unsupported";
        // The payload is the property named by the type, so type "image" reads message["image"]. A
        // missing type becomes "unsupported", which normally has no payload, so the payload fields
        // stay null.
        var payload = message[type] as JsonObject;
        WhatsAppMessageKind kind = type switch
        {
            "text" => WhatsAppMessageKind.Text,
            "image" => WhatsAppMessageKind.Image,
            "document" => WhatsAppMessageKind.Document,
            "audio" => WhatsAppMessageKind.Audio,
            "video" => WhatsAppMessageKind.Video,
            "sticker" => WhatsAppMessageKind.Sticker,
            "location" => WhatsAppMessageKind.Location,
            "contacts" => WhatsAppMessageKind.Contacts,
            "button" => WhatsAppMessageKind.Button,
            "interactive" => WhatsAppMessageKind.Interactive,
            "reaction" => WhatsAppMessageKind.Reaction,
            "template" => WhatsAppMessageKind.Template,
            _ => WhatsAppMessageKind.Unsupported
        };

        string? body = null;
        string? buttonPayload = null;
        // Audio, Sticker, Template and Unsupported get no body.
        switch (kind)
        {
            case WhatsAppMessageKind.Text:
                body = Text(payload, "body");
                break;
            case WhatsAppMessageKind.Image:
            case WhatsAppMessageKind.Document:
            case WhatsAppMessageKind.Video:
                body = Text(payload, "caption");
                break;
            case WhatsAppMessageKind.Location:
                // Name, address and "(latitude, longitude)" are joined with blank parts skipped.
                // For example, name "Clinic" with no address and coordinates 1.5 and 2 gives
                // "Clinic (1.5, 2)".
                body = string.Join(" ", new[]
                {
                    Text(payload, "name"), Text(payload, "address"),
                    payload?["latitude"] is null ? null : $"({payload["latitude"]}, {payload["longitude"]})"
                }.Where(part => !string.IsNullOrWhiteSpace(part)));
                break;
            case WhatsAppMessageKind.Contacts:
                // Contacts are read from the array directly because the "contacts" payload is an
                // array, so the JsonObject cast left payload null.
                body = string.Join(", ", Items(message["contacts"])
                    .Select(card => Text(card["name"], "formatted_name")).Where(name => !string.IsNullOrWhiteSpace(name)));
                break;
            case WhatsAppMessageKind.Button:
                body = Text(payload, "text");
                buttonPayload = Text(payload, "payload");
                break;
            case WhatsAppMessageKind.Interactive:
                // A button reply is preferred over a list reply. Its title becomes the body and
                // its id becomes the payload.
                var reply = payload?["button_reply"] as JsonObject ?? payload?["list_reply"] as JsonObject;
                body = Text(reply, "title");
                buttonPayload = Text(reply, "id");
                break;
            case WhatsAppMessageKind.Reaction:
                body = Text(payload, "emoji");
                break;
        }

        // A media id is taken only for the media kinds. MimeType and FileName are still read from
        // any object payload.
        bool hasMedia = kind is WhatsAppMessageKind.Image or WhatsAppMessageKind.Document
            or WhatsAppMessageKind.Audio or WhatsAppMessageKind.Video or WhatsAppMessageKind.Sticker;
        // A blank body is stored as null. ReplyToId uses the context id, and for reactions it
        // falls back to the id of the message reacted to.
        return new()
        {
            Id = id, CustomerPhone = customerPhone, CustomerUserId = customerUserId,
            CustomerProfileName = profileName, CustomerUsername = username, FromBusiness = fromBusiness,
            Timestamp = Timestamp(message), Kind = kind, Body = string.IsNullOrWhiteSpace(body) ? null : body,
            MediaId = hasMedia ? Text(payload, "id") : null,
            MimeType = Text(payload, "mime_type"), FileName = Text(payload, "filename"),
            ReplyToId = Text(message["context"], "id") ??
                        (kind == WhatsAppMessageKind.Reaction ? Text(payload, "message_id") : null),
            ButtonPayload = buttonPayload
        };
    }

    /// <summary>
    /// Reads "timestamp" as whole seconds since the Unix epoch, from either a JSON string or a
    /// number. If the value is missing or unparseable, the current UTC time is used instead.
    /// </summary>
    private static DateTime Timestamp(JsonNode? node) =>
        long.TryParse(node?["timestamp"]?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value)
            ? DateTimeOffset.FromUnixTimeSeconds(value).UtcDateTime : DateTime.UtcNow;

    /// <summary>
    /// Blank or invalid JSON gives null instead of throwing.
    /// </summary>
    private static JsonNode? Parse(string json)
    {
        try { return string.IsNullOrWhiteSpace(json) ? null : JsonNode.Parse(json); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// A node that is not an array gives an empty sequence. Array elements that are not objects are
    /// skipped.
    /// </summary>
    private static IEnumerable<JsonObject> Items(JsonNode? node) =>
        node is JsonArray array ? array.OfType<JsonObject>() : Array.Empty<JsonObject>();

    /// <summary>
    /// Only JSON string values are returned. For {"id": 5}, Text(node, "id") is null.
    /// </summary>
    private static string? Text(JsonNode? node, string property) =>
        node is JsonObject obj && obj[property] is JsonValue value && value.TryGetValue<string>(out string? text)
            ? text : null;
}
