// Stand-in for the MiniJSON snippet: parses JSON through Newtonsoft into Dictionary<string, object>, List<object>,
// long, double, string, bool and null, as MiniJSON yields them.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			try
			{
				return ToPlain(JToken.Parse(json));
			}
			catch(Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}

		static object ToPlain(JToken token)
		{
			switch(token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach(var p in (JObject)token)
					{
						dict[p.Key] = ToPlain(p.Value);
					}
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach(var t in (JArray)token)
					{
						list.Add(ToPlain(t));
					}
					return list;
				case JTokenType.Integer: return token.Value<long>();
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Boolean: return token.Value<bool>();
				case JTokenType.Null: return null;
				default: return token.ToString();
			}
		}
	}
}
