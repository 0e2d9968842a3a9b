/*
 * Copies NavMesh area masks into shared ints on every update. The enemy's own mask is looked up by
 * its loid, and the target's mask is copied only while a target exists. With no target,
 * _SceneTargetMask keeps its last value, and the task always returns Running.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using UnityEngine;
using rpg.gameobject;
using pellavel;



namespace rpg.bd
{
	[TaskCategory ("Quest Hunter")]
	public class EnemyWatchForNavmeshMasks : Action 
	{
		[SharedRequired]
		[SerializeField]
		private SharedInt _SelfMask;
		
		[SharedRequired]
		[SerializeField]
		private SharedInt _SceneTargetMask;
		
		[SharedRequired]
		[SerializeField]
		private SharedSceneTarget _SceneTarget;
		
		
		private bool m_initialized;
		/// <summary>
		/// The loid is cached once at the first start.
		/// </summary>
		private string m_loid;
		
		
		public override void OnStart()
		{
			if(!m_initialized)
			{
				Enemy_BD enemy = GetComponent<Enemy_BD>();
				m_loid = enemy.loid;
				m_initialized = true;
			}
		}


		public override TaskStatus OnUpdate()
		{
			_SelfMask.Value = GameObjectNavMeshAreaMask.GetMask(m_loid);
			
			SceneTargetWrapper wrapper = _SceneTarget.Value;
			if(wrapper != null && wrapper.target != null)
			{
				_SceneTargetMask.Value = GameObjectNavMeshAreaMask.GetMask(wrapper.target.loid);
			}
			
			return TaskStatus.Running;
		}
	}
}
