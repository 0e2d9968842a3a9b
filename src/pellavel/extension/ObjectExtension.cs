namespace pellavel.extension
{
	public static class ObjectExtension
	{
		/// <summary>
		/// True for null and for an engine object that has been destroyed.
		/// </summary>
		public static bool IsNull(this object obj)
		{
			return obj == null || obj is UnityEngine.Object && (UnityEngine.Object)obj == null;
		}
	}
}
