// Stand-in for the PlayFab SDK's JSON helpers (PlayFab.Json): a working replacement on System.Text.Json.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PlayFab.Json
{
    /// <summary>A parsed JSON object: nested objects are JsonObject, arrays List&lt;object&gt;, numbers long or double.</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return JsonWrapper.SerializeObject(this);
        }
    }

    public static class JsonWrapper
    {
        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static T DeserializeObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, s_options);
        }

        public static string SerializeObject(object json)
        {
            return json == null ? "null" : JsonSerializer.Serialize(json, json.GetType(), s_options);
        }
    }
}
