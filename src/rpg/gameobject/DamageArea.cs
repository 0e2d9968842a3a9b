/*
 * Deals repeated hits to living scene targets inside an enemy's trigger, at most once per attack
 * interval for each target. The trigger callbacks keep a record per loid with a timer and an
 * inside flag. Update advances every timer and sends a hit event for each target that is inside
 * and whose timer has reached the interval.
 */
namespace rpg.gameobject
{
	using System.Collections.Generic;
	using UnityEngine;
	using pellavel;
	using rpg.game;
	using rpg.gameitem;

	public class DamageArea : GameItemObject
	{
		class Target
		{
			public SceneTarget target;
			public float time;
			public bool inTrigger;
		}

		Enemy m_enemy;
		float m_attackInterval;
		Dictionary<string, Target> m_targets = new Dictionary<string, Target>(8);

		protected override void Init()
		{
			m_enemy = this.gameItem.asEnemy;
			m_attackInterval = m_enemy.attackInterval;
		}

		void OnTriggerEnter(Collider c)
		{
			var target = GameHelpers.GetSceneTarget(c);
			if (!target) return;

			if (!target.alive) return;

			Target t = GetTarget(target.loid);
			if (t != null)
			{
				t.inTrigger = true;
				return;
			}
				
			// Starting the timer at the interval makes the first hit land on the next Update after
			// entry.
			m_targets.Add(target.loid, new Target {target = target, time = m_attackInterval, inTrigger = true});
		}

		void OnTriggerExit(Collider c)
		{
			var target = GameHelpers.GetSceneTarget(c);
			if (!target) return;

			Target t = GetTarget(target.loid);
			if (t != null)
				t.inTrigger = false;
		}

		private void Update()
		{
			if (!this.initialized) return;
			
			float dt = GameTime.gameDeltaTime;
			
             Dictionary<string, Target>.Enumerator etor = m_targets.GetEnumerator();
             while (etor.MoveNext())
             {
                 Target t = etor.Current.Value;

                 // Timers keep running while a target is outside. With an interval of 1.5, a
                 // target that stayed out for 2 seconds is hit at once when it re-enters.
                 t.time += dt;

                 if (!t.inTrigger) continue;
					
                 if (t.time < m_attackInterval)
                     continue;
					
                 QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams
                     {
                         target = t.target.loid,
                         damage = 10,
                         damageType = DamageType.Attack
                     });
                 t.time = 0;
             }
		}

		Target GetTarget(string loid)
		{
			Target t;
			m_targets.TryGetValue(loid, out t);
			return t;
		}
	}
}
