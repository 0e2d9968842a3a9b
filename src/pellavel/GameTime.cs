namespace pellavel
{
	/// <summary>
	/// A game clock that stands still while the game is paused, beside a real clock that always
	/// runs. Update is called once at the start of each frame.
	/// </summary>
	public static class GameTime
	{
		public static double gameTime { get; private set; }
		public static double realTime { get; private set; }
		public static float gameDeltaTime { get; private set; }
		public static float realDeltaTime { get; private set; }

		public static void Update(bool pauseGame)
		{
			realDeltaTime = UnityEngine.Time.unscaledDeltaTime;
			gameDeltaTime = pauseGame ? 0f : UnityEngine.Time.deltaTime;
			realTime += realDeltaTime;
			gameTime += gameDeltaTime;
		}
	}
}
