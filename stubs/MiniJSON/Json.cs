// Stand-in for the MiniJSON parser that the game ships as outside code. It hands the parsing on to
// Newtonsoft.Json and returns the same plain shapes: Dictionary<string, object>, List<object>, long, double,
// string, bool or null (null also for text that is not JSON).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    return reader.Read() ? null : Convert(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in (JObject)token) dict[p.Key] = Convert(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var t in (JArray)token) list.Add(Convert(t));
                    return list;
                case JTokenType.Integer: return token.ToObject<long>();
                case JTokenType.Float: return token.ToObject<double>();
                case JTokenType.Boolean: return token.ToObject<bool>();
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return token.ToString();
            }
        }
    }
}
