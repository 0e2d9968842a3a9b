/*
 * Conditional that picks a target from the objects the operated object's TriggerDetector currently
 * reports. The detector is fetched again whenever the operated object changes. OnUpdate takes the
 * first object that carries a GameItemObject with a scene target, optionally limited to the enemy
 * walkable nav mesh mask. It then writes that object to whichever of the three shared outputs are
 * bound.
 */
using System.Linq;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using pellavel.unity;
using pellavel.behaviordesigner.tasks.unity;
using rpg.gameobject;

namespace rpg.bd
{
	[TaskCategory("Quest Hunter")]
	public class SelectTarget : Conditional_OperatedObject
	{
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTaget;

		[SharedRequired]
		[SerializeField]
		private SharedTransform _SceneTargetTransform;

		[SharedRequired]
		[SerializeField]
		private SharedGameObject _SceneTargetGameObject;

		[SerializeField]
		private SharedBool _CanSelectDead;
		
		[SerializeField]
		private SharedBool _InWalkableZone;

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
			// Fails if no detector has been fetched yet, or if neither the target output nor the
			// transform output is bound.
			if(m_triggerDetector == null || (_SceneTaget.IsNone && _SceneTargetTransform.IsNone))
				return TaskStatus.Failure;
			var inWalkableZone = _InWalkableZone.Value;
			var selectedTarget = m_triggerDetector.triggedGameObjecs.FirstOrDefault(go => {
				if(!go)
					return false;
				var obj = go.GetComponent<GameItemObject>();
				if( !obj || obj.sceneTarget == null)
					return false;
				if(inWalkableZone && !GameObjectNavMeshAreaMask.CheckMask(obj.loid, NavMeshAreas.enemyWalkableMask))
					return false;
				return true;
			});
			if(!selectedTarget)
				return TaskStatus.Failure;
			var gameItemObj = selectedTarget.GetComponent<GameItemObject>();
			// The alive check applies only to the first match. If that match is dead and
			// _CanSelectDead is off, the task fails even when a live candidate comes later in the
			// list.
			if( !gameItemObj || gameItemObj.sceneTarget == null ||
				(!gameItemObj.sceneTarget.alive && !_CanSelectDead.Value))
				return TaskStatus.Failure;

			if (!_SceneTaget.IsNone)
				_SceneTaget.SetValue(new SceneTargetWrapper(gameItemObj.sceneTarget));
			if (!_SceneTargetTransform.IsNone)
				_SceneTargetTransform.SetValue(gameItemObj.transform);
			if (!_SceneTargetGameObject.IsNone)
				_SceneTargetGameObject.SetValue(gameItemObj.gameObject);
			return TaskStatus.Success;
		}
	}
}
