/*
 * Rotates a quaternion from a start to a target over time. Update is called each frame with the
 * elapsed time, and value is read between calls. onEnd compares the elapsed time with the stored
 * duration, and SetTo starts a new run from wherever the rotation currently is.
 */
using UnityEngine;

namespace pellavel
{
	public class SlerpQuaternion
	{
		#region fields
		private Quaternion m_from = Quaternion.identity;
		private Quaternion m_to = Quaternion.identity;
		private Quaternion m_value = Quaternion.identity;
		private float m_time = 0;
		private float m_duration = 0;
        private float m_inverseDuration = 0;
		#endregion fields
		
		#region properties
		public Quaternion value { get { return m_value; } }
        public bool onEnd { get { return m_time >= m_duration; } }
		#endregion properties

        #region methods		
        public void Reset(Quaternion from, Quaternion to, float duration)
		{
			m_from = from;
			m_to = to;
			// A non-positive duration is replaced by 1, so the inverse below never divides by
			// zero.
			m_duration = (duration > 0 ? duration : 1);
			m_inverseDuration = 1f / m_duration;
			m_time = 0;
			m_value = m_from;
		}

		public void ResetSpeed(Quaternion from, Quaternion to, float speed)
		{
			m_from = from;
			m_to = to;
			if (speed <= 0)
				speed = 1;
			// Quaternion.Angle gives degrees, so the duration is degrees over speed: 90 degrees at
			// speed 45 takes 2. Identical rotations give 0, which makes onEnd true at once and
			// falls back to an inverse of 1.
			float duration = Quaternion.Angle(from, to);
			m_duration = duration / speed;
			m_inverseDuration = m_duration > 0 ? 1f / m_duration : 1f; 
			m_time = 0;
			m_value = m_from;
		}
		
		public void SetTo(Quaternion to, float speed)
		{
			ResetSpeed(m_value, to, speed);
		}

		public void Update(float dt)
		{
			m_time += dt;
			// Clamp01 holds value on the target once time passes the end.
			float delta = Mathf.Clamp01(m_time * m_inverseDuration);
			m_value = Quaternion.Slerp(m_from, m_to, delta);
		} 
		#endregion methods
    }
}
