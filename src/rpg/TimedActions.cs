/*
 * Invokes the inspector event once, after the delay has passed in game time.
 */
using UnityEngine;

using UnityEngine.Events;
using pellavel;

#region	REGION TimedActions

namespace rpg
{
	public class TimedActions : MonoBehaviour 
	{
		[SerializeField]
		float _Delay;
		
		[SerializeField]
		UnityEvent _Actions;
		
		float m_delay;
		float m_time;
		bool m_done;
		
		void Awake()
		{
			m_delay = _Delay;
		}
		
		/// <summary>
		/// The elapsed time is never reset. If the new delay is already passed, the event fires on
		/// the next frame.
		/// </summary>
		public void SetDelay(float delay)
		{
			m_delay = delay;
		}
		
		void Update()
		{
			if(m_done)
			{
				return;
			}
			
			m_time += GameTime.gameDeltaTime;
			
			if(m_time < m_delay)
			{
				return;
			}
			
			_Actions.Invoke();
			m_done = true;
		}
	}
}
#endregion	//	TimedActions
