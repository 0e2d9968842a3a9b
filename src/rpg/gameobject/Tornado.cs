/*
 * A trigger zone that tracks living Enemy_BD targets inside its sphere. Each time a target's timer
 * reaches _RepeatInterval of game time while it is inside, the zone pushes it outward and sends a
 * hit event with the attacker, damage and type given to Init. Targets stay in the list after they
 * leave, with inTrigger cleared, so re-entry reuses the same entry and timer. Init should be
 * called before any hit can occur.
 */
using UnityEngine;
using pellavel;
using pellavel.math;
using pellavel.utils;
using System.Collections.Generic;
using System.Linq;

namespace rpg.gameobject
{
	/**
	 * Темный ритуал, feature "Смерчь"
	 */
	public class Tornado : MonoBehaviour
	{
		// ----------------------------------------------------------------
		public void Init(string loid, float damage, rpg.game.DamageType damageType)
		{
			m_attackerLOID = loid;
			m_damage = damage;
			m_damageType = damageType;
		}
		
		// ----------------------------------------------------------------
		private void OnTriggerEnter(Collider c)
		{
			Enemy_BD e = c.GetComponent<Enemy_BD>();
			if(!e) //-V607
			{
				return;
			}
			
			SceneTarget target = c.GetSceneTarget();
			if(!target || !target.alive)
			{
				return;
			}

			// One entry per SceneTarget prevents a returning enemy from being added twice.
			Target t = m_targets.FirstOrDefault(_ => _.target == target);
			if(t != null)
			{
				t.inTrigger = true;
			}
			else
			{
				// The timer starts at the interval, so the first Update after entry hits at once.
				m_targets.Add(new Target(){target = target, enemy = e, time = _RepeatInterval, inTrigger = true});
			}
		}
		
		// ----------------------------------------------------------------
		private void OnTriggerExit(Collider c)
		{
			SceneTarget target = c.GetSceneTarget();
			if(!target)
			{
				return;
			}
			
			Target t = m_targets.FirstOrDefault(_ => _.target == target);
			if(t != null)
			{
				t.inTrigger = false;
			}
		}

		// ----------------------------------------------------------------
		private void Update()
		{
			float dt = GameTime.gameDeltaTime;
			
			// Entries are never removed, including those whose enemy has been destroyed. Those
			// entries are skipped.
			foreach(Target t in m_targets)
			{
				if(!t.enemy)
				{
					continue; //-V607
				}
				
				// The timer keeps running while the target is outside, so a target re-entering
				// after at least one interval is hit at once.
				t.time += dt;
				if(t.time < _RepeatInterval)
				{
					continue;
				}
				
				if(!t.inTrigger)
				{
					continue;
				}
				
				Vector3 dir = t.enemy.transform.position - transform.position;
				// The push distance is meant to carry the enemy past the trigger edge. For
				// example, radius 3, a distance of 1 and an extra 0.5 give a push of 2.5.
				float dist = _Trigger.radius - dir.magnitude + _AdditionalDist;
				dir.Normalize();
				t.enemy.AddImpulse(dist, _PushSpeed, dir);
				
				rpg.game.QHEvents.SendA2A_Hit(m_attackerLOID, new rpg.game.QHEvents.HitParams(){target = t.target.loid, damage = m_damage, damageType = m_damageType});
				
				// Resetting the timer only after a hit spaces repeat hits one interval apart.
				t.time = 0f;
			}
		}
		
		[SerializeField]
		private float _RepeatInterval;
		[SerializeField]
		private SphereCollider _Trigger; //attached to object
		[SerializeField]
		private float _AdditionalDist;
		[SerializeField]
		private float _PushSpeed;
		
		private class Target
		{
			public SceneTarget target;
			public Enemy_BD enemy;
			public float time;
			public bool inTrigger;
		}
		private List<Target> m_targets = new List<Target>(8);
		
		private float m_damage;
		private rpg.game.DamageType m_damageType;
		private string m_attackerLOID;
	}
}
