using System;

namespace pellavel
{
	/// <summary>
	/// The string that StringEnum.GetStringValue returns for an enum value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class StringEnumAttribute : Attribute
	{
		public StringEnumAttribute(string value)
		{
			this.value = value;
		}

		public string value { get; private set; }
	}
}
