/*
 * Conditional that succeeds when the operated object's TriggerDetector currently reports any
 * object carrying a GameItemObject with a scene target. Unlike SelectTarget, it applies no alive
 * or walkable filter and writes no output. The detector is fetched again each time the operated
 * object changes.
 */
using System.Linq;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel.unity;
using pellavel.behaviordesigner.tasks.unity;
using rpg.gameobject;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class IsTargetDetecting : Conditional_OperatedObject
	{
		private TriggerDetector m_triggerDetector;

		public override void OnAwake()
		{
			onOperatedObjectUpdated += ()=>{
				m_triggerDetector = operatedObject.GetComponent<TriggerDetector>();
			};
			base.OnAwake();
		}

		public override TaskStatus OnUpdate()
		{
			if(m_triggerDetector == null)
				return TaskStatus.Failure;
			var selectedTarget = m_triggerDetector.triggedGameObjecs.FirstOrDefault(go => {
				if(!go)
					return false;
				var obj = go.GetComponent<GameItemObject>();
				if( !obj || obj.sceneTarget == null)
					return false;
				return true;
			});
			return selectedTarget ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			m_triggerDetector = null;
		}
	}
}
