/*
 * Chooses the treasure position on first read, at random among the non-null treasure places, or at
 * the world origin if there are none. The choice is cached for later reads. The inspector-assigned
 * events fire when the treasure is found and when the level is left with it.
 */
using UnityEngine;
using UnityEngine.Events;
using pellavel;
using pellavel.math;
using pellavel.utils;

namespace rpg
{
	public class TreasureLevelParams : MonoBehaviour
	{
		// ----------------------------------------------------------------
		public Vector3 treasurePos
		{
			get
			{
				if(!m_initialized)
				{
					Init();
				}
				return m_treasurePos;
			}
		}

		// ----------------------------------------------------------------
		public bool treasureFound{ get{ return m_treasureFound; } }

		// ----------------------------------------------------------------
		private void Init()
		{
			if(m_initialized)
			{
				return;
			}
			
			Transform[] places = _TreasurePlaces.GetNonNull();
			if(places.Length == 0)
			{
				m_treasurePos = Vector3.zero;
			}
			else
			{
				// One entry is picked from the filtered array, so unassigned slots are never
				// chosen.
				m_treasurePos = places[pellavel.math.Random.Default.Next(places.Length)].position;
			}
			
			m_initialized = true;
		}

		// ----------------------------------------------------------------
		public void OnTreasure()
		{
			_TreasureActions.Invoke();
			// The listeners run before the flag is set, so any listener reading treasureFound
			// still sees false.
			m_treasureFound = true;
		}

		// ----------------------------------------------------------------
		public void OnExitWithTreasure()
		{
			_FinishLevelActions.Invoke();
		}

		[SerializeField]
		private Transform[] _TreasurePlaces;
		[SerializeField]
		private UnityEvent _TreasureActions;
		[SerializeField]
		private UnityEvent _FinishLevelActions;

		private Vector3 m_treasurePos;
		private bool m_treasureFound = false;
		
		private bool m_initialized = false;
	}
}
