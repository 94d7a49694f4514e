// Stand-in for the JSONObject library, parsing with System.Text.Json: only the members this project calls.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject {
    // The children of an array or object; for an object, keys holds their names in the same order.
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public float n;
    public string str;

    public JSONObject(string text) : this(JsonSerializer.Deserialize<JsonElement>(text)) {
    }

    JSONObject(JsonElement element) {
        switch(element.ValueKind) {
            case JsonValueKind.Object:
                foreach(JsonProperty property in element.EnumerateObject()) {
                    keys.Add(property.Name);
                    list.Add(new JSONObject(property.Value));
                }
                break;
            case JsonValueKind.Array:
                foreach(JsonElement child in element.EnumerateArray()) {
                    list.Add(new JSONObject(child));
                }
                break;
            case JsonValueKind.Number:
                n = element.GetSingle();
                break;
            case JsonValueKind.String:
                str = element.GetString();
                break;
        }
    }

    public JSONObject GetField(string name) {
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }
}
