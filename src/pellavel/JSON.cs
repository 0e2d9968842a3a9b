/*
 * Converts objects to compact JSON and back through Newtonsoft.Json. Null input or any exception
 * becomes an empty string or null.
 */
using Newtonsoft.Json;

namespace pellavel
{
	public static class JSON
	{
		/// <summary>
		/// Null and default-valued members are left out, so fields holding 0 or false vanish from
		/// the output and come back as defaults.
		/// </summary>
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			DefaultValueHandling = DefaultValueHandling.Ignore,
			NullValueHandling = NullValueHandling.Ignore,
		};

		public static string ToJSON<T>(T obj)
		{
			if (obj == null)
			{
				return string.Empty;
			}
			try
			{
				return JsonConvert.SerializeObject(obj, Formatting.None, settings);
			}
			catch
			{
				return string.Empty;
			}
		}

		public static T FromJSON<T>(string json) where T: class
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				return JsonConvert.DeserializeObject<T>(json, settings);
			}
			catch
			{
				return null;
			}
		}
	}
}
