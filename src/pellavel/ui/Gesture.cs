namespace pellavel.ui
{
	/// <summary>
	/// A recognised gesture at screen position x, y; value is the pinch distance as a fraction of
	/// the screen width.
	/// </summary>
	public class Gesture
	{
		public enum Type
		{
			Tap,
			SwipeLeft,
			SwipeRight,
			SwipeUp,
			SwipeDown,
			PinchIn,
			PinchOut,
		}

		public Type type;
		public int x;
		public int y;
		public float value;
	}
}
