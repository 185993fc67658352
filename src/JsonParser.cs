using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Reads JSON text into plain values: objects as Dictionary&lt;string, object&gt;, arrays as
/// List&lt;object&gt;, whole numbers that fit as int and other numbers as double, strings, bools
/// and null.
/// </summary>
public sealed class JsonParser {
    /// <summary>
    /// The value of the text, or null when the text is null or not JSON.
    /// </summary>
    public object Parse(string text) {
        if (text == null) return null;
        try {
            using (JsonDocument document = JsonDocument.Parse(text)) {
                return ToValue(document.RootElement);
            }
        } catch (JsonException) {
            return null;
        }
    }

    private static object ToValue(JsonElement element) {
        switch (element.ValueKind) {
            case JsonValueKind.Object:
                Dictionary<string, object> members = new Dictionary<string, object>();
                foreach (JsonProperty member in element.EnumerateObject()) members[member.Name] = ToValue(member.Value);
                return members;
            case JsonValueKind.Array:
                List<object> items = new List<object>();
                foreach (JsonElement item in element.EnumerateArray()) items.Add(ToValue(item));
                return items;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                int whole;
                return element.TryGetInt32(out whole) ? (object)whole : element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
