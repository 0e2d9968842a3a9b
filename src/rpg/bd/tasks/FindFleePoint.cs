/*
 * Behavior tree action that picks a reachable navmesh point for a fleeing enemy and writes it to a
 * shared Vector3. OnUpdate runs SeekFleePath from the agent's position. SeekFleePath first samples
 * near the start, then tries eight rotated candidates 15 units out, then a wider fallback.
 * SamplePoint does each navmesh sample and path check.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using pellavel.unity;
using UnityEngine;
using UnityEngine.AI;

namespace rpg.bd.tasks
{
	[TaskCategory("Quest Hunter")]
	public class FindFleePoint : Action
	{
		[SharedRequired][SerializeField] private SharedVector3 _DestinationPoint;

		private pellavel.unity.TriggerDetector m_triggerDetector;

		private const float FLEE_POINT_SEARCH_DISTANCE = 15f;
		private const float FLEE_POINT_FAIL_SEARCH_DISTANCE = 25f;
		private const int FLEE_POINT_SEEK_TRY = 8;

		public override TaskStatus OnUpdate()
		{
			// An unbound shared variable fails the task before any navmesh query runs.
			if (_DestinationPoint.IsNone)
				return TaskStatus.Failure;

			var fleePoint = Vector3.zero;
			
			if (!SeekFleePath(transform.position, ref fleePoint))
				return TaskStatus.Failure;
			

			_DestinationPoint.Value = fleePoint;

			return TaskStatus.Success;
		}

		public static bool SeekFleePath(Vector3 fromPos, ref Vector3 fleePoint)
		{
			// сначала пробуем прямо к нам
			var dist = FLEE_POINT_SEARCH_DISTANCE;
			if (SamplePoint(fromPos, fromPos, dist, ref fleePoint))
				return true;

			var dir = pellavel.unity.RandomExtension.NextDir3(pellavel.math.Random.Default);
			dir.y = 0;
			dir.Normalize();
			float degreeStep = 45f;
			// Eight tries at 45° steps cover the full circle from a random horizontal start; e.g.
			// i = 3 rotates the 15-unit offset by 135° about the up axis.
			for (int i = 0; i < FLEE_POINT_SEEK_TRY; ++i)
			{
				var angle = degreeStep * i;
				var q = Quaternion.AngleAxis(angle, Vector3.up);
				var p = q * (dir * dist);
				if (SamplePoint(fromPos, fromPos + p, dist, ref fleePoint))
					return true;
			}

			// As a last resort, search a 25-unit radius around the start and accept a partial
			// path.
			return SamplePoint(fromPos, fromPos, FLEE_POINT_FAIL_SEARCH_DISTANCE, ref fleePoint, true);
		}

		static bool SamplePoint(Vector3 fromPos, Vector3 pos, float searchDist, ref Vector3 point, bool allowIncomplete = false)
		{
			NavMeshHit hit;

			// Sampling uses the walk filter but the path check uses the flee filter, so a point
			// must be both walkable and reachable from fromPos while fleeing.
			if (!NavMesh.SamplePosition(pos, out hit, searchDist, NavMeshHelpers.enemyWalkQueryFilter))
				return false;

			var path = new NavMeshPath();
			if (!NavMesh.CalculatePath(fromPos, hit.position, NavMeshHelpers.enemyFleeQueryFilter, path))
				return false;
			
			// point is written before the completeness check, so a false return can still leave it
			// changed.
			point = hit.position;

			if (!allowIncomplete && path.status != NavMeshPathStatus.PathComplete)
				return false;
			
			return true;
		}
	}
}
