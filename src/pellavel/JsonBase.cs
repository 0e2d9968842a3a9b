using System;
using System.Globalization;

namespace pellavel
{
	/// <summary>
	/// Conversions of parsed JSON scalars (string, long, double, bool) to the wanted type.
	/// </summary>
	public abstract class JsonBase
	{
		protected static bool GetInt(object obj, out int value)
		{
			return Get(obj, out value);
		}

		protected static bool GetFloat(object obj, out float value)
		{
			return Get(obj, out value);
		}

		protected static bool GetString(object obj, out string value)
		{
			return Get(obj, out value);
		}

		/// <summary>
		/// Objects, arrays, null and values that do not convert (text that is no number, numbers
		/// out of range) give false and default.
		/// </summary>
		private static bool Get<T>(object obj, out T value)
		{
			value = default(T);
			if (!(obj is IConvertible))
				return false;
			try
			{
				value = (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
