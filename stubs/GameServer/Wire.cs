// Stand-in for the game's backend: reads MKNet's type-tagged request JSON generically.
using System;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// One request as the handlers see it: the short type name of the body, the body with "$type"
    /// keys dropped and "$values" unwrapped, and the headers.
    /// </summary>
    public class Request
    {
        public string Type;
        public JObject Body;
        public NameValueCollection Headers;

        public string UserId { get { return Headers == null ? null : Headers["UserId"]; } }

        public string Str(string name) { return Wire.Str(Body[name]); }
        public int Int(string name, int fallback = 0) { JToken t = Body[name]; return t == null || t.Type == JTokenType.Null ? fallback : t.Value<int>(); }
        public long Long(string name) { JToken t = Body[name]; return t == null || t.Type == JTokenType.Null ? 0 : t.Value<long>(); }
        public bool Bool(string name) { JToken t = Body[name]; return t != null && t.Type == JTokenType.Boolean && t.Value<bool>(); }
        public JObject Obj(string name) { return Body[name] as JObject; }
        public JArray Arr(string name) { return Body[name] as JArray ?? new JArray(); }
    }

    public class ServerError : Exception
    {
        public int Status { get; private set; }

        public ServerError(string message, int status = 400) : base(message)
        {
            Status = status;
        }
    }

    public static class Wire
    {
        public static Request ReadMessage(string json, NameValueCollection headers)
        {
            JObject message = JObject.Parse(json);
            JObject body = message["body"] as JObject;
            if (body == null)
            {
                throw new ServerError(Errors.UNABLE_TO_PARSE_BODY);
            }
            return new Request { Type = ShortTypeName(Str(body["$type"])), Body = (JObject)Clean(body), Headers = headers };
        }

        /// <summary>
        /// "TorvaRa.Networking.UserData.MKRequestUserDataLoad, TorvaRa" gives "MKRequestUserDataLoad".
        /// </summary>
        public static string ShortTypeName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return string.Empty;
            }
            string full = typeName.Split(',')[0].Trim();
            return full.Substring(Math.Max(full.LastIndexOf('.'), full.LastIndexOf('+')) + 1);
        }

        /// <summary>
        /// The assembly part of a "$type" value, e.g. "TorvaRa".
        /// </summary>
        public static string AssemblyName(string typeName)
        {
            int comma = typeName == null ? -1 : typeName.IndexOf(',');
            return comma < 0 ? null : typeName.Substring(comma + 1).Trim();
        }

        public static JToken Clean(JToken token)
        {
            JObject obj = token as JObject;
            if (obj != null)
            {
                if (obj["$values"] != null)
                {
                    return Clean(obj["$values"]);
                }
                JObject cleaned = new JObject();
                foreach (JProperty p in obj.Properties().Where(p => p.Name != "$type"))
                {
                    cleaned[p.Name] = Clean(p.Value);
                }
                return cleaned;
            }
            JArray arr = token as JArray;
            if (arr != null)
            {
                return new JArray(arr.Select(Clean));
            }
            return token.DeepClone();
        }

        public static string Str(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }
    }
}
