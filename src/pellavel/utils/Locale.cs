using System.Globalization;
using System.Threading;

namespace pellavel.utils
{
	public static class Locale
	{
		/// <summary>
		/// Makes number and date text culture-neutral on every thread, so data and saves read and
		/// write the same whatever the machine's language.
		/// </summary>
		public static void Init()
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}
	}
}
