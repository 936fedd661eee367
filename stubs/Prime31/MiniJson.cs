// Stands in for Prime31's MiniJson: decodes JSON through System.Text.Json into Hashtable/ArrayList/string/double/bool.
using System.Collections;
using System.Text.Json;

namespace Prime31
{
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (var doc = JsonDocument.Parse(json))
                    return ToObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var table = new Hashtable();
                    foreach (var p in e.EnumerateObject())
                        table[p.Name] = ToObject(p.Value);
                    return table;
                case JsonValueKind.Array:
                    var list = new ArrayList();
                    foreach (var v in e.EnumerateArray())
                        list.Add(ToObject(v));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
