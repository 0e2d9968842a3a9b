/*
 * Reports game objects entering and leaving its trigger volume. It sends trigger events that carry
 * this object's id along with the other object's id and item id. Colliders without a
 * GameItemObject are ignored. Both handlers are virtual, and PlatformObject overrides them and
 * also calls them directly.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;
using ExitGames.Client.Photon;

namespace rpg.gameobject
{
	public class HIO_Trigger : HeroInteractionObject
	{
		protected virtual void OnTriggerEnter(Collider c)
		{
			var go = c.GetComponent<GameItemObject>();
			if (go)
			{
				QHEvents.SendM2A_OnTriggerEnter(loid, new QHEvents.OnTriggerParam {
					loid = go.loid,
					itemID = go.itemID
				});
			}
		}

		protected virtual void OnTriggerExit(Collider c)
		{
			var go = c.GetComponent<GameItemObject>();
			if (go)
			{
				QHEvents.SendM2A_OnTriggerExit(loid, new QHEvents.OnTriggerParam {
					loid = go.loid,
					itemID = go.itemID
				});
			}
		}
	}
}
