/*
 * Behavior tree condition that succeeds only when the shared scene target exists and reports
 * itself alive; a null target fails.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class IsTargetAlive : Conditional
	{
		[SharedRequired][SerializeField] private SharedSceneTarget _Target;

		public override TaskStatus OnUpdate()
		{
			var st = _Target.Value;
			return st != null && st.alive ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
}
