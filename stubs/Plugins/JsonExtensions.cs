// Stand-in for the JSON string extension that the plugin parses with: hands on to System.Text.Json.
// An object becomes a Hashtable, an array an ArrayList, a number a double; text that is not a JSON
// object gives an empty Hashtable.
using System.Collections;
using System.Text.Json;

public static class JsonExtensions
{
    public static Hashtable hashtableFromJson(this string json)
    {
        try
        {
            using (var document = JsonDocument.Parse(json))
                return document.RootElement.ValueKind == JsonValueKind.Object
                    ? (Hashtable)Convert(document.RootElement) : new Hashtable();
        }
        catch (JsonException)
        {
            return new Hashtable();
        }
    }

    static object Convert(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var table = new Hashtable();
                foreach (var property in element.EnumerateObject())
                    table[property.Name] = Convert(property.Value);
                return table;
            case JsonValueKind.Array:
                var list = new ArrayList();
                foreach (var item in element.EnumerateArray())
                    list.Add(Convert(item));
                return list;
            case JsonValueKind.Number: return element.GetDouble();
            case JsonValueKind.String: return element.GetString();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }
}
