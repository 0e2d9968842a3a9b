/*
 * Moves a float from a start toward a target over time. One of the Reset, SetTo or Advance methods
 * starts a run, then Update, fed the elapsed time each frame, moves value until onEnd turns true.
 * The Speed variants turn a rate into a duration first. SetTo and Advance start from the current
 * value, so a run can be retargeted midway without a jump.
 */
using UnityEngine;

namespace pellavel
{
    public class LerpFloat
    {
        #region fields
        private float m_from = 0;
        private float m_to = 0;
        private float m_value = 0;
        private float m_time = 0;
        private float m_inverseDuration = 0;
        private bool m_done = true;
        #endregion fields

        #region properties
        public float value { get { return m_value; } }
        public bool onEnd { get { return m_done; } }
        #endregion properties

        #region methods
        public void Reset(float from, float to, float duration)
        {
            m_from = from;
            m_to = to;
            m_value = m_from;
            // A zero-length move or a non-positive duration finishes at once: value is the target,
            // Update returns early, and m_inverseDuration is never computed from zero.
            if (from == to || duration <= 0)
            {
                m_value = to;
                m_done = true;
            }
			else
			{
				m_done = false;
				m_inverseDuration = 1f / duration;
				m_time = 0;
			}
        }

        public void ResetSpeed(float from, float to, float speed)
        {
            m_from = from;
            m_to = to;
			m_value = m_from;
			if (speed <= 0 || from == to)
            {
                m_value = to;
                m_done = true;
            }
            else
            {
				m_done = false;
				// Abs makes the direction irrelevant: from 2 to 8, or from 8 to 2, at speed 3 both
				// give a duration of 2.
				float duration = Mathf.Abs((to - from) / speed);
				m_inverseDuration = 1f / duration;
				m_time = 0;
            }
        }

        public void SetTo(float to, float duration)
        {
            Reset(m_value, to, duration);
        }

        public void SetToSpeed(float to, float speed)
        {
            ResetSpeed(m_value, to, speed);
        }

        public void AdvanceTo(float advance, float duration)
        {
            // Adds to the current target, not the current value: two quick AdvanceTo(5) calls
            // starting from 0 aim first for 5, then for 10.
            Reset(m_value, m_to + advance, duration);
        }

        public void AdvanceToSpeed(float advance, float speed)
        {
            ResetSpeed(m_value, m_to + advance, speed);
        }

        /// <summary>
        /// Also moves m_to, so a later Advance call counts from this value.
        /// </summary>
        public void SetValue(float value)
        {
			m_to = value;
            m_value = value;
            m_done = true;
        }

        public void Update(float dt)
        {
			if (m_done)
				return;
			m_time += dt;
			float delta = m_time * m_inverseDuration;
			// Once elapsed time covers the duration, value snaps exactly to the target instead of
			// stopping at a Lerp fraction just below 1.
			if (delta >= 1)
			{
				m_value = m_to;
				m_done = true;
			}
			else
				m_value = Mathf.Lerp(m_from, m_to, delta);
        }
		#endregion methods
    }
}
