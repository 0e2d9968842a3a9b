/*
 * Behavior tree condition that succeeds when the operated object's trigger detector currently
 * holds some game item object with a scene target, optionally only ones standing in enemy-walkable
 * navmesh areas.
 */
using rpg.gameobject;
using pellavel.behaviordesigner.tasks.unity;
using pellavel.unity;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using System.Linq;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class HasAnyTarget : Conditional_OperatedObject
	{
		[SerializeField] private SharedBool _InWalkableZone;

		private pellavel.unity.TriggerDetector m_triggerDetector;

		public override void OnAwake()
		{
			// The detector is fetched again each time onOperatedObjectUpdated fires, including any
			// firing caused by base.OnAwake, which is why the handler is added first.
			onOperatedObjectUpdated += () =>
			{
				m_triggerDetector = operatedObject.GetComponent<TriggerDetector>();
			};
			base.OnAwake();
		}

		public override TaskStatus OnUpdate()
		{
			if (!m_triggerDetector)
				return TaskStatus.Failure;

			var inWalkableZone = _InWalkableZone.Value;
			var anyGO = m_triggerDetector.triggedGameObjecs.FirstOrDefault(go =>
			{
				// Destroyed or null entries in the detector list are skipped rather than failing
				// the whole check.
				if (!go)
					return false;
				var giObject = go.GetComponent<GameItemObject>();
				if (!giObject || giObject.sceneTarget == null)
					return false;
				if (inWalkableZone && !GameObjectNavMeshAreaMask.CheckMask(giObject.loid, NavMeshAreas.enemyWalkableMask))
					return false;
				return true;
			});

			return anyGO ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_InWalkableZone = false;
			m_triggerDetector = null;
		}
	}
}
