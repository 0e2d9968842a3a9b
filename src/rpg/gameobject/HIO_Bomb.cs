/*
 * Makes a carried item explode. On an explode event it hits every game object on the breakable,
 * enemy or hero layers within the item's radius with damage and a pushback, sends an exploded
 * event, and then runs its explosion actions. A bomb that receives the exploded event without
 * having exploded itself only runs those actions. The m_exploded flag keeps one bomb from
 * exploding twice and from replaying its actions. The NavMesh obstacle is enabled only while the
 * bomb is laying.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;
using UnityEngine.AI;
using System.Collections.Generic;

namespace rpg.gameobject
{
	public class HIO_Bomb : HIO_CarriedItem
	{
		[SerializeField]
		private UnityEvent	_ExplosionActions;

		private NavMeshObstacle	m_obstacle;
		private bool		m_exploded;

		protected override void Init()
		{
			// This must be fetched before base.Init, because the base calls
			// SetState(State.Laying), which calls OnNewState and enables this obstacle.
			m_obstacle = GetComponent<NavMeshObstacle>();

			base.Init();
		}

		protected override void OnGameEvent(IEvent e)
		{
			switch (e.eventType)
			{
				case QHEventType.M2M_Explode:
					OnExplode(e.asString);
					break;
				case QHEventType.M2A_Exploded:
					if (!m_exploded)
					{
						_ExplosionActions.Invoke();
					}
					break;
			}
			base.OnGameEvent(e);
		}

		protected override void OnNewState(State newState)
		{
			switch (newState)
			{
				case State.Laying:
					m_obstacle.enabled = true;
					break;
				case State.Dropped:
					m_obstacle.enabled = false;
					break;
				default:
					m_obstacle.enabled = false;
					break;
			}
		}
		 
		private void OnExplode(string dropperID)
		{
			if (m_exploded)
			{
				return;
			}
			m_exploded = true;

			UpdatePosition();
			Vector3 pos = transform.position;

			rpg.gameitem.Interactable i = interactable.interactable;
			// value2 is both the search radius and an input to the damage and pushback formulas,
			// with value as the other input.
			float radius = i.value2;
			int layerMask = Layers.ToMask(Layers.hp) | Layers.ToMask(Layers.enemy) | Layers.ToMask(Layers.hero);
			var colliders = Physics.OverlapSphere(pos, radius, layerMask);
			// Several colliders on one object return the same GameItemObject, so the set makes
			// each object take only one hit.
			var hitItems = new HashSet<GameItemObject>();
			foreach (var collider in colliders)
			{
				var gio = collider.GetComponent<GameItemObject>();
				if (!gio || !hitItems.Add(gio))
				{
					continue;
				}
				float distance				= (gio.transform.position - pos).magnitude;
				float damage				= GameUtils.CalculateExplosionDamage(distance, i.value, i.value2);
				// Objects whose computed damage is zero or less get no hit event and no pushback.
				if (damage <= 0)
				{
					continue;
				}
				// The push points away from the blast centre, so an object exactly at the centre
				// gets a zero direction and no push.
				Vector3 dir					= (gio.transform.position - pos).normalized;
				float pushback				= GameUtils.CalculateExplosionPushback(distance, i.value, i.value2);
				Vector3 pushBackImpulse		= dir * pushback;
				QHEvents.SendA2A_Hit(loid, new QHEvents.HitParams {
					target = gio.loid,
					damageType = DamageType.Explosion,
					damage = damage,
					pushBackImpulse = new rpg.game.Position(pushBackImpulse)
				});
			}
			
			// The event is sent before the local actions run, and only after every hit has been
			// sent.
			QHEvents.SendM2A_Exploded(loid);

			_ExplosionActions.Invoke();
		}

	}
}
