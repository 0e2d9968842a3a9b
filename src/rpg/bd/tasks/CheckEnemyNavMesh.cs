using rpg.bd.tasks;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesignerConditional = BehaviorDesigner.Runtime.Tasks.Conditional;
using SharedInt = BehaviorDesigner.Runtime.SharedInt;
using SharedBool = BehaviorDesigner.Runtime.SharedBool;

namespace rpg.bd.tasks {

	/// <summary>
	/// Задача проверяет, что поверхность под врагом находится в пределах разрешенных областей.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class CheckEnemyNavMesh : BehaviorDesignerConditional {

		[SerializeField] private SharedInt _AreaMask;	// Перечень областей NavMesh, в которых находится враг.
		[SerializeField] private SharedBool _FearLights;// Враг боится света.

		private int m_areasMask;	// Разрешенные области для врагов.

		public override void OnStart() {
			// A light-fearing enemy is checked against enemyWalkableMask, any other enemy against
			// enemyWalkableMaskNoLight.
			m_areasMask = _FearLights.Value ? NavMeshAreas.enemyWalkableMask : NavMeshAreas.enemyWalkableMaskNoLight;
		}

		public override TaskStatus OnUpdate() {
			var areaBits = _AreaMask.Value;
			// Succeeds if the current areas share at least one bit with the allowed set; an area
			// mask of 0 always fails.
			return (areaBits & m_areasMask) != 0 ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset() {
			_AreaMask = null;
			_FearLights = null;
		}
	}
}
