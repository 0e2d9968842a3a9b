using UnityEngine;

namespace pellavel
{
	public class LerpVector3
	{
		#region fields
		private Vector3 m_from = Vector3.zero;
		private Vector3 m_to = Vector3.zero;
		private Vector3 m_value = Vector3.zero;
		private float m_time = 0;
		private float m_duration = 0;
		private float m_inverseDuration = 0;
		#endregion fields

		#region properties
		public Vector3 value { get { return m_value; } }
		/// <summary>
		/// When duration is 0 or less, onEnd is true right away, and the next Update sets value to
		/// the target.
		/// </summary>
		public bool onEnd { get { return m_time >= m_duration; } }
		#endregion properties

		#region methods
		public void Reset(Vector3 from, Vector3 to, float duration)
		{
			m_from = from;
			m_to = to;
			m_duration = duration;
			m_inverseDuration = duration > 0 ? 1f / duration : 0;
			m_time = 0;
			m_value = m_from;
		}

		public void Update(float dt)
		{
			m_time += dt;
			float delta = onEnd ? 1f : Mathf.Clamp01(m_time * m_inverseDuration);
			m_value = Vector3.Lerp(m_from, m_to, delta);
		}

		#endregion methods
	}
}
