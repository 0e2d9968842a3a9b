/*
 * Sets up and queries the navigation mesh for enemy movement. Init builds a walk filter and a flee
 * filter; both use agent type 0 and make the light areas cost 1000, and they differ only in their
 * area mask. The filter properties hold default filters until Init runs. GetMaskAtPoint and
 * FindPoint snap a position to the nearest mesh point. FindReachablePoint and FindPath fan out up
 * to eight directions around a seek point, and they keep the first candidate that a path from the
 * start can reach. IsPathExist reuses one static path object between calls.
 */
using UnityEngine;
using UnityEngine.AI;

namespace rpg
{
	#region REGION NavMeshHelpers
	public static class NavMeshHelpers
	{
		static NavMeshPath m_path;
		static NavMeshQueryFilter m_enemyWalkQueryFilter;
		static NavMeshQueryFilter m_enemyFleeQueryFilter;

		public static NavMeshQueryFilter enemyWalkQueryFilter{ get{return m_enemyWalkQueryFilter;} }
		public static NavMeshQueryFilter enemyFleeQueryFilter{ get{return m_enemyFleeQueryFilter;} }

		//====================================================
		const int ENEMY_LIGHT_AREA_COST_MULTIPLIER = 1000;	
		/// <summary>
		/// Both filters make light areas 1000 times as costly, so a route prefers to go around lit
		/// ground. The mask still allows light areas when no other route exists.
		/// </summary>
		public static void Init()
		{
			int agentTypeID = 0;
			m_enemyWalkQueryFilter = new NavMeshQueryFilter();
			m_enemyWalkQueryFilter.agentTypeID = agentTypeID;
			m_enemyWalkQueryFilter.areaMask = NavMeshAreas.enemyWalkableMask;
			m_enemyWalkQueryFilter.SetAreaCost(NavMeshAreas.lightArea, ENEMY_LIGHT_AREA_COST_MULTIPLIER);
			m_enemyWalkQueryFilter.SetAreaCost(NavMeshAreas.lightAreaExtension, ENEMY_LIGHT_AREA_COST_MULTIPLIER);

			m_enemyFleeQueryFilter = new NavMeshQueryFilter();
			m_enemyFleeQueryFilter.agentTypeID = agentTypeID;
			m_enemyFleeQueryFilter.areaMask = NavMeshAreas.enemyFleeMask;
			m_enemyFleeQueryFilter.SetAreaCost(NavMeshAreas.lightArea, ENEMY_LIGHT_AREA_COST_MULTIPLIER);
			m_enemyFleeQueryFilter.SetAreaCost(NavMeshAreas.lightAreaExtension, ENEMY_LIGHT_AREA_COST_MULTIPLIER);
		}
		
		//====================================================

		public const float PICK_MASK_DISTANCE = 0.1f;
		public static bool GetMaskAtPoint(Vector3 pos, out int mask)
		{
			mask = 0;

			NavMeshHit hit;
			// The nearest mesh point must lie within 0.1 units. Otherwise the method reports
			// failure and the mask stays 0.
			if(!NavMesh.SamplePosition(pos, out hit, PICK_MASK_DISTANCE, NavMesh.AllAreas))
			{
				return false;
			}
			mask = hit.mask;
			return true;
		}

		//====================================================

		public static bool FindPoint(Vector3 fromPos, float distance, Vector3 direction, float seekArea, int mask, out Vector3 point)
		{
			point = fromPos;
			Vector3 offset = direction * distance;
			NavMeshHit hit;
			// On failure the point stays at fromPos, so callers must check the return value.
			if(!NavMesh.SamplePosition(offset + fromPos, out hit, seekArea, mask))
			{
				return false;
			}
			point = hit.position;
			return true;
		}
		
		//====================================================
		
		public static bool IsPathExist(Vector3 from, Vector3 to, int mask)
		{
			// The path object is created on the first call and then reused, so a later call
			// overwrites its corners.
			if(m_path == null)
			{
				m_path = new NavMeshPath();
			}
			
			// CalculatePath can succeed with only a partial path, so the check also requires a
			// complete status.
			return NavMesh.CalculatePath(from, to, mask, m_path) && 
						m_path.status == NavMeshPathStatus.PathComplete;
		}

		public struct SeekParams
		{
			public Vector3 fromPoint;
			public Vector3 seekPoint;
			public float seekRadiusMin;
			public float seekRadiusMax;
			public Vector3 startSeekDir;
			public int mask;
		}

		const int SEEK_TRY = 8;
		public static bool FindReachablePoint(SeekParams sp, out Vector3 point)
		{
			point = sp.fromPoint;
			
			// Flattening the seek point and direction makes the fan lie on the ground plane at
			// height zero.
			sp.seekPoint.y = 0;
			sp.startSeekDir.y = 0;
			sp.startSeekDir.Normalize();
			
			float deltaAngle = 45;
			// The search is centered on the middle of the radius band. For example, min 2 and max
			// 6 give a distance of 4 and a sampling radius of 2.
			float distance = (sp.seekRadiusMax + sp.seekRadiusMin) * 0.5f;
			float seekRadius = (sp.seekRadiusMax - sp.seekRadiusMin) * 0.5f;
			
			for(int i = 0; i < SEEK_TRY; i++)
			{
				// The angles run 0, -45, 45, -90, 90, -135, 135, -180, so the directions nearest
				// startSeekDir are tried first.
				int angleMultiplier = (i + 1) / 2;
				if((i & 0x1) > 0) angleMultiplier = -angleMultiplier;
				float angle = deltaAngle * angleMultiplier;
				Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
				Vector3 seekDir = rotation * sp.startSeekDir;
				Vector3 seekPoint;
				if(!NavMeshHelpers.FindPoint(sp.seekPoint, distance, seekDir, seekRadius, sp.mask, out seekPoint))
				{
					continue;
				}
				
				if(!IsPathExist(sp.fromPoint, seekPoint, sp.mask))
				{
					continue;
				}
				
				point = seekPoint;
				return true;
			}
			
			return false;
		}


		/// <summary>
		/// Uses the same direction fan as FindReachablePoint. It allocates its own path object, so
		/// the result is not the shared static path. A path counts when CalculatePath succeeds,
		/// even if it is only partial.
		/// </summary>
		public static bool FindPath(SeekParams sp, out NavMeshPath resPath)
		{
			resPath = null;

			sp.seekPoint.y = 0;
			sp.startSeekDir.y = 0;
			sp.startSeekDir.Normalize();
			
			float deltaAngle = 45;
			float distance = (sp.seekRadiusMax + sp.seekRadiusMin) * 0.5f;
			float seekRadius = (sp.seekRadiusMax - sp.seekRadiusMin) * 0.5f;
			NavMeshPath path = new NavMeshPath();
			for(int i = 0; i < SEEK_TRY; i++)
			{
				int angleMultiplier = (i + 1) / 2;
				if((i & 0x1) > 0) angleMultiplier = -angleMultiplier;
				float angle = deltaAngle * angleMultiplier;
				Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
				Vector3 seekDir = rotation * sp.startSeekDir;
				Vector3 seekPoint;
				if(!NavMeshHelpers.FindPoint(sp.seekPoint, distance, seekDir, seekRadius, sp.mask, out seekPoint))
				{
					continue;
				}
				
				if(!NavMesh.CalculatePath(sp.fromPoint, seekPoint, sp.mask, path))
				{
					continue;
				}
				
				resPath = path;
				return true;
			}
			
			return false;
		}



	}
	#endregion
}
