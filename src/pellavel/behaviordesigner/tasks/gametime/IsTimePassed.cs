/*
 * Behavior tree condition that succeeds once GameTime.gameTime reaches the shared start time plus
 * a delay.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.gametime
{
	[TaskCategory("2 Zombie/GameTime")]
	public class IsTimePassed : Conditional
	{
		[SerializeField]
		SharedFloat _Delay;
		[SharedRequired]
		[SerializeField]
		SharedDouble _SinceTime;

		public override TaskStatus OnUpdate()
		{
			float delay = _Delay.Value;
			// A zero or negative delay succeeds at once, without reading the start time.
			if (delay <= 0.0f)
				return TaskStatus.Success;
			double startTime = _SinceTime.Value;
			// Example: start 10.0 and delay 5 succeed from game time 15.0 onward, since the check
			// is inclusive.
			return GameTime.gameTime >= startTime + delay ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_Delay = 0.0f;
			_SinceTime = 0.0;
		}
	}
}
