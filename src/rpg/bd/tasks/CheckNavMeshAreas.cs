using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesignerConditional = BehaviorDesigner.Runtime.Tasks.Conditional;
using SharedInt = BehaviorDesigner.Runtime.SharedInt;

namespace rpg.bd.tasks {

	/// <summary>
	/// Задача проверяет, что поверхность под объектом находится в пределах разрешенных областей.
	/// </summary>
	[TaskCategory("Quest Hunter")]
	public class CheckNavMeshAreas: BehaviorDesignerConditional {

		[SerializeField] private SharedInt _AreaMask;			// Перечень областей NavMesh, в которых находится объект.
		[SerializeField] private SharedNavMeshArea[] _Areas;	// Области навигациии.

		private int m_areasMask;	// Разрешенные области передвижения.

		/// <summary>
		/// The mask is built once on awake, so later changes to _Areas are not picked up. Without
		/// areas it stays 0 and the check always fails.
		/// </summary>
		public override void OnAwake() {
			if (_Areas != null)
				m_areasMask = NavMeshAreas.ToMask(_Areas.Select(a => a.Value).ToArray());
		}

		public override TaskStatus OnUpdate() {
			var areaBits = _AreaMask.Value;
			// Succeeds if any current area is also in the allowed set.
			return (areaBits & m_areasMask) != 0 ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset() {
			_AreaMask = 0;
			_Areas = null;
		}
	}
}
