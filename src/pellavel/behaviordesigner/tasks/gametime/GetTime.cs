/*
 * Behavior tree action that copies GameTime.gameTime into a shared double and succeeds on every
 * update; reset sets the value to zero.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.gametime
{
	[TaskCategory("2 Zombie/GameTime")]
	public class GetTime : Action
	{
		[SharedRequired]
		[SerializeField]
		SharedDouble _Time;

		public override TaskStatus OnUpdate()
		{
			_Time.Value = GameTime.gameTime;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Time = 0.0;
		}
	}
}
