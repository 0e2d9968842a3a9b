using UnityEngine;

namespace rpg
{
    public class ImpulseSimulator
    {
        /// <summary>
        /// Constant deceleration that stops exactly after distance: a = -v²/(2d) and end time =
        /// 2d/v. For example, d 4 and v 8 give a = -8 and an end time of 1 s. distance and
        /// startSpeed must be non-zero.
        /// </summary>
        public ImpulseSimulator(float distance, float startSpeed, Vector3 direction)
        {
            m_startSpeed = startSpeed;
            m_direction = direction;
            m_acceleration = -startSpeed * startSpeed / (2.0f * distance);
            m_endTime = 2.0f * distance / startSpeed;
        }

        public bool finished
        {
            get { return m_time == m_endTime; }
        }

        /// <summary>
        /// Returns the displacement for this step. Time is clamped to the end, so the total never
        /// exceeds distance and finished becomes true exactly there.
        /// </summary>
        public Vector3 Simulate(float dt)
        {
            float prev = Calculate(m_time);
            m_time += dt;

            if(m_time > m_endTime)
            {
                m_time = m_endTime;
            }

            float cur = Calculate(m_time);

            return m_direction * (cur - prev);
        }

        float Calculate(float t)
        {
            return m_startSpeed * t + m_acceleration * t * t * 0.5f;
        }

        float m_startSpeed;
        float m_acceleration;
        Vector3 m_direction;
        float m_endTime;
        float m_time;
    }
}
