// Stands in for the Stripe API's reading of request parameters: the form encoding Stripe.net sends
// (a[b][0][c]=v in POST bodies and GET query strings) turned into a JSON tree.
using System.Text.Json.Nodes;
using Microsoft.Extensions.Primitives;

namespace ValmeRex.OutsideServices.Stripe;

internal static class StripeForm
{
    public static async Task<JsonObject> ReadAsync(HttpRequest request)
    {
        IEnumerable<KeyValuePair<string, StringValues>> pairs = request.Query;
        if (request.HasFormContentType)
            pairs = pairs.Concat(await request.ReadFormAsync());

        var root = new JsonObject();
        foreach (var (key, values) in pairs)
        {
            foreach (var value in values)
                Put(root, Segments(key), value ?? string.Empty);
        }
        return (JsonObject)Arrays(root)!;
    }

    public static string? Text(JsonNode? node, string name)
        => node is JsonObject obj && obj[name] is JsonValue value ? value.ToString() : null;

    public static bool Has(JsonNode? node, string name) => node is JsonObject obj && obj.ContainsKey(name);

    /// <summary>
    /// Any value other than "true", in any letter case, reads as false here, where Stripe answers
    /// an invalid boolean with an error.
    /// </summary>
    public static bool? Bool(JsonNode? node, string name)
        => Text(node, name) is { } text ? string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) : null;

    public static long? Long(JsonNode? node, string name)
        => long.TryParse(Text(node, name), out var value) ? value : null;

    public static JsonObject Metadata(JsonNode? node)
    {
        var result = new JsonObject();
        if (node is JsonObject obj && obj["metadata"] is JsonObject metadata)
        {
            foreach (var (key, value) in metadata)
                result[key] = value?.ToString();
        }
        return result;
    }

    /// <summary>
    /// A copy with "true"/"false" turned into booleans, for settings trees such as the portal
    /// features (metadata stays text).
    /// </summary>
    public static JsonNode? Typed(JsonNode? node) => node switch
    {
        JsonObject obj => new JsonObject(obj.Select(p => KeyValuePair.Create(p.Key, Typed(p.Value)))),
        JsonArray array => new JsonArray(array.Select(Typed).ToArray()),
        JsonValue value when value.ToString() is "true" => JsonValue.Create(true),
        JsonValue value when value.ToString() is "false" => JsonValue.Create(false),
        _ => node?.DeepClone()
    };

    private static List<string> Segments(string key)
    {
        var segments = new List<string>();
        var open = key.IndexOf('[');
        segments.Add(open < 0 ? key : key[..open]);
        while (open >= 0)
        {
            var close = key.IndexOf(']', open);
            if (close < 0) break;
            segments.Add(key[(open + 1)..close]);
            open = key.IndexOf('[', close);
        }
        return segments;
    }

    private static void Put(JsonObject root, List<string> segments, string value)
    {
        var current = root;
        for (var i = 0; i < segments.Count - 1; i++)
        {
            var name = segments[i] == string.Empty ? current.Count.ToString() : segments[i];
            if (current[name] is not JsonObject child)
            {
                child = new JsonObject();
                current[name] = child;
            }
            current = child;
        }
        var last = segments[^1] == string.Empty ? current.Count.ToString() : segments[^1];
        current[last] = value;
    }

    /// <summary>Objects whose keys are all indexes become arrays, in index order.</summary>
    private static JsonNode? Arrays(JsonNode? node)
    {
        if (node is not JsonObject obj)
            return node?.DeepClone();
        // Any object whose keys all parse as integers becomes an array, so metadata such as
        // metadata[0]=x turns into a list that Metadata then drops, where Stripe keeps such keys
        // as given.
        if (obj.Count > 0 && obj.All(p => int.TryParse(p.Key, out _)))
            return new JsonArray(obj.OrderBy(p => int.Parse(p.Key)).Select(p => Arrays(p.Value)).ToArray());
        return new JsonObject(obj.Select(p => KeyValuePair.Create(p.Key, Arrays(p.Value))));
    }
}
