using System.Text.Json.Nodes;

namespace ValmeRex.Services.WhatsApp;

/// <summary>
/// Builds the JSON bodies for the two payloads the business send must produce on the
/// platform: plain text (only deliverable inside the 24h customer-service window) and a
/// pre-approved template (settlement, consent and reactivation outside it), plus the
/// definition body used to create a template.
///
/// Only one of "to" or "recipient" may be set on any payload. New recipients use the
/// business-scoped user id once Meta has confirmed one; the phone number is kept as
/// a send target and as the identifier Meta still uses when it reports the BSUID.
/// </summary>
public static class WhatsAppPayloads
{
    public static JsonObject Text(string phoneNumber, string businessScopedUserId, string body)
    {
        var payload = Recipient(phoneNumber, businessScopedUserId);
        payload["type"] = "text";
        // Text goes out verbatim, unlike template values, which pass through Sanitize. Link
        // previews are switched off.
        payload["text"] = new JsonObject { ["preview_url"] = false, ["body"] = body };
        return payload;
    }

    /// <summary>
    /// Named parameters are used when the keys are not purely numeric (patient_name, ...)
    /// so the template can be approved and read in plain English. Numeric-only keys fall
    /// back to positional, ordered by their number.
    /// </summary>
    public static JsonObject Template(
        string phoneNumber,
        string businessScopedUserId,
        string templateName,
        string language,
        IReadOnlyList<KeyValuePair<string, string>> parameters)
    {
        var template = new JsonObject
        {
            ["name"] = templateName,
            ["language"] = new JsonObject { ["code"] = language }
        };

        // With no parameters, the components array is left out entirely.
        if (parameters.Count > 0)
        {
            // A single non-digit key makes the whole set named. One payload never mixes named and
            // positional parameters.
            var named = !parameters.All(p => p.Key.All(char.IsDigit));
            var parameterArray = new JsonArray();
            // Numeric keys sort by value, not by text: keys 2, 10, 1 go out as 1, 2, 10. Named
            // keys keep the caller's order.
            foreach (var (name, value) in named ? parameters.AsEnumerable() : parameters.OrderBy(p => int.Parse(p.Key)))
            {
                var parameter = new JsonObject { ["type"] = "text" };
                if (named) parameter["parameter_name"] = name;
                parameter["text"] = Sanitize(value);
                parameterArray.Add(parameter);
            }

            template["components"] = new JsonArray
            {
                new JsonObject { ["type"] = "body", ["parameters"] = parameterArray }
            };
        }

        var payload = Recipient(phoneNumber, businessScopedUserId);
        payload["type"] = "template";
        payload["template"] = template;
        return payload;
    }

    /// <summary>
    /// Body for creating a template on the WABA. Examples keyed only by digits are sent as
    /// positional samples; anything else makes a named-parameter template.
    /// </summary>
    public static JsonObject TemplateDefinition(
        string name,
        string language,
        string category,
        string body,
        IReadOnlyList<KeyValuePair<string, string>> examples,
        IReadOnlyList<string> quickReplies)
    {
        var bodyComponent = new JsonObject { ["type"] = "BODY", ["text"] = body };
        // An empty example list counts as not positional.
        var positional = examples.Count > 0 && examples.All(e => e.Key.All(char.IsDigit));

        if (examples.Count > 0)
        {
            // Positional samples go out in list order, unsorted, unlike in Template. List position
            // must therefore match {{1}}, {{2}}, and so on.
            bodyComponent["example"] = positional
                ? new JsonObject
                {
                    ["body_text"] = new JsonArray
                    {
                        new JsonArray(examples.Select(e => (JsonNode?)JsonValue.Create(e.Value)).ToArray())
                    }
                }
                : new JsonObject
                {
                    ["body_text_named_params"] = new JsonArray(examples
                        .Select(e => (JsonNode?)new JsonObject { ["param_name"] = e.Key, ["example"] = e.Value })
                        .ToArray())
                };
        }

        var components = new JsonArray { bodyComponent };
        if (quickReplies.Count > 0)
        {
            components.Add(new JsonObject
            {
                ["type"] = "BUTTONS",
                ["buttons"] = new JsonArray(quickReplies
                    .Select(text => (JsonNode?)new JsonObject { ["type"] = "QUICK_REPLY", ["text"] = text })
                    .ToArray())
            });
        }

        var definition = new JsonObject
        {
            ["name"] = name,
            ["language"] = language,
            ["category"] = category,
            ["components"] = components
        };
        // Because positional is false when there are no examples, a template with no examples is
        // still declared named.
        if (!positional) definition["parameter_format"] = "named";
        return definition;
    }

    static JsonObject Recipient(string phoneNumber, string businessScopedUserId)
    {
        var obj = new JsonObject { ["messaging_product"] = "whatsapp", ["recipient_type"] = "individual" };
        // Blank or whitespace-only identifiers are left out rather than written as empty fields.
        if (!string.IsNullOrWhiteSpace(businessScopedUserId)) obj["recipient"] = businessScopedUserId;
        else if (!string.IsNullOrWhiteSpace(phoneNumber)) obj["to"] = phoneNumber;
        return obj;
    }

    /// <summary>
    /// Cloud API rejects a template parameter containing a line break, a tab, or four or
    /// more consecutive spaces. Several clinic values (a note, an address) carry all three.
    /// </summary>
    static string Sanitize(string value)
    {
        // Example: "Flat 2\r\n\tMain St" becomes "Flat 2 Main St". Empty pieces between adjacent
        // breaks are dropped, so a single space joins the parts.
        var cleaned = string.Join(
            ' ',
            value.Split(new[] { '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        while (cleaned.Contains("    ", StringComparison.Ordinal)) cleaned = cleaned.Replace("    ", "   ", StringComparison.Ordinal);
        // A value that ends up blank becomes "-", so a parameter is never sent empty.
        return string.IsNullOrWhiteSpace(cleaned) ? "-" : cleaned.Trim();
    }
}
