/*
 * Action that stays Running until game time strictly exceeds the start time captured in OnStart
 * plus the wait duration.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.gametime
{
	[TaskCategory("2 Zombie/GameTime")]
	public class Wait : Action
	{
		[SerializeField]
		SharedFloat _WaitTime;

		private double m_startTime;
		private float m_waitDuration;

		public override void OnStart()
		{
			m_startTime = GameTime.gameTime;
			// The duration is read only once, so changing the shared value during the wait has no
			// effect.
			m_waitDuration = _WaitTime.Value;
		}

		public override TaskStatus OnUpdate()
		{
			if (m_startTime + m_waitDuration < GameTime.gameTime)
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Running;
		}

		public override void OnReset()
		{
			_WaitTime = 0.0f;
			m_startTime = 0.0f;
			m_waitDuration = 0.0f;
		}
	}
}
