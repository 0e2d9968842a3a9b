using System;
using System.Reflection;

namespace pellavel
{
	public static class StringEnum
	{
		/// <summary>
		/// Returns the value's StringEnum attribute string, or null when it has none.
		/// </summary>
		public static string GetStringValue(this Enum value)
		{
			var field = value.GetType().GetField(value.ToString());
			var attribute = field != null ? field.GetCustomAttribute<StringEnumAttribute>() : null;
			return attribute != null ? attribute.value : null;
		}
	}
}
