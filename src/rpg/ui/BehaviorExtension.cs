namespace rpg.ui
{
	public static class BehaviorExtension
	{
		/// <summary>
		/// The location behaviour as T, or null when it is another kind.
		/// </summary>
		public static T As<T>(this location.Behavior behavior) where T : location.Behavior
		{
			return behavior as T;
		}
	}
}
