/*
 * Repeatedly damages targets inside a trigger collider: Init must run first, each entering target
 * gets a timer that Update advances, and every interval a hit event is sent for targets still
 * inside.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using pellavel;

namespace rpg.gameobject
{
	public class AutoDamageRepeatTrigger : MonoBehaviour
	{
		class Target
		{
			public SceneTarget target;
			public float time;
			public bool inTrigger;
		}

		//--------------------------------- FIELDS ------------------------------------

		private float m_damage;
		private DamageType m_damageType;
		private string m_attackerLOID;

		[SerializeField] float _RepeatInterval;
		[SerializeField] bool _EnemyOnly;
		
		private bool m_initialized;
		
		private List<Target> m_targets = new List<Target>(8);

		//------------------------------- PUBLIC METHODS ------------------------------- 
	
		public void Init( string loid, float damage, DamageType damageType )
		{
			m_attackerLOID = loid;
			m_damage = damage;
			m_damageType = damageType;
			m_initialized = true;
		}
		
		void OnTriggerEnter( Collider c )
		{
			if( !m_initialized )
				return;

			var target = GameHelpers.GetSceneTarget(c);
			if( !target || !target.alive )
				return;

			if( _EnemyOnly )
			{
				var go = target.lo.gameItem;
				if( go.type != GameItem.Type.Enemy )
					return;
			}

			// Targets are never removed, so a returning target reuses its entry and timer.
			var t = m_targets.FirstOrDefault(x=>x.target==target);
			if( t != null )
			{
				t.inTrigger=true;
				return;
			}

			// The timer starts at the full interval so the first Update after entry hits at once.
			m_targets.Add(
			new Target()
			{
				target = target,
				time = _RepeatInterval,
				inTrigger = true
			});
		}
		
		void OnTriggerExit( Collider c )
		{
			if( !m_initialized )
				return;

			var target = GameHelpers.GetSceneTarget(c);
			if( !target )
				return;
			
			Target t = m_targets.FirstOrDefault(x=>x.target==target);
			if( t!=null )			
				t.inTrigger = false;
		}

		void Update()
		{
			float dt = GameTime.gameDeltaTime;
			foreach( var t in m_targets )
			{
				// The timer keeps running while the target is outside, so re-entering after a full
				// interval also hits on the next Update.
				t.time += dt;
				if( t.time < _RepeatInterval )
					continue;
				if( t.inTrigger == false )
					continue;
			
				QHEvents.SendA2A_Hit(m_attackerLOID, new QHEvents.HitParams()
				{
					target = t.target.loid,
					damage = m_damage,
					damageType = m_damageType,
				});

				// Resetting to zero, rather than subtracting the interval, keeps hits at least one
				// interval apart whatever the frame length.
				t.time = 0.0f;
			}
		}
	}
}
