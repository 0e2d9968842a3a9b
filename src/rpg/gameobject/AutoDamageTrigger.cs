/*
 * Damages each live target entering the trigger once per Init, optionally pushing it away from
 * this object; Init also clears the record of already-hit targets so the trigger can strike them
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using rpg.game;

namespace rpg.gameobject
{
	public class AutoDamageTrigger : MonoBehaviour
	{
		//--------------------------------- FIELDS ------------------------------------

		private float m_damage;
		private DamageType m_damageType;
		private float m_pushBack;
		private string m_attackerLOID;

		private bool m_initialized;

		private List<SceneTarget> m_damaged = new List<SceneTarget>(8);

		//------------------------------- PUBLIC METHODS ------------------------------

		public void Init( string loid, float damage, DamageType damageType, float pushBack = 0.0f )
		{
			m_attackerLOID = loid;
			m_damage = damage;
			m_damageType = damageType;
			m_pushBack = pushBack;
			m_initialized = true;
			m_damaged.Clear();
		}
		
		void OnTriggerEnter( Collider c )
		{
			if( !m_initialized )
				return;

			var target = GameHelpers.GetSceneTarget(c);
			if( target == null || !target.alive || m_damaged.Contains(target) )
				return;

			// Only a positive pushBack adds an impulse, directed from this object's position
			// toward the target and scaled by pushBack.
			if( m_pushBack > 0.0f )
			{
				QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams()
				{
					target = target.loid,
					damage = m_damage,
					damageType = m_damageType,
					pushBackImpulse = new Position(Helpers.GetDir3(transform.position,target.GetPosition())*m_pushBack)
				});
			}
			else
			{
				QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams()
				{
					target = target.loid,
					damage = m_damage,
					damageType = m_damageType,
				});
			}
			
			// Recorded so later entries of the same target are ignored until the next Init.
			m_damaged.Add(target);
		}
	}
}
