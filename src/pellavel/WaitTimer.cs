namespace pellavel
{
	/// <summary>
	/// Counts down on GameTime.gameTime. A timer that was never started neither waits nor fires.
	/// </summary>
	public class WaitTimer
	{
		private double m_endTime;
		private bool m_started;

		public WaitTimer()
		{
		}

		public WaitTimer(double seconds)
		{
			Reset(seconds);
		}

		public bool fired { get { return m_started && GameTime.gameTime >= m_endTime; } }
		public bool waiting { get { return m_started && GameTime.gameTime < m_endTime; } }

		public void Reset(double seconds)
		{
			m_endTime = GameTime.gameTime + seconds;
			m_started = true;
		}

		public static implicit operator bool(WaitTimer timer)
		{
			return timer != null && timer.fired;
		}
	}
}
