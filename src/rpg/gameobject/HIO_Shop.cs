/*
 * Opens a shop for the local current hero on interaction by sending an open_shop client event with
 * the shop and NPC details and the upgrade and sell options.
 */
#define WRITELOG

using UnityEngine;
using pellavel;
using rpg.game;
using rpg.location;
using UnityEngine.Events;
using rpg.ui;
using static rpg.ui.HUD;

namespace rpg.gameobject
{
	public class HIO_Shop : HeroInteractionObject
	{
		[SerializeField]
		private string _ShopName;

		[SerializeField]
		private string _NPCName;

		[SerializeField]
		private string _NPCIcon;

		[SerializeField]
		private bool _AllowUpgrades;

		[SerializeField]
		private bool _AllowSell	= true;

		protected override void OnInteraction(string actorID)
		{
			// Other actors are ignored, and base.OnInteraction is never called here, so
			// _OnInteracionEvents do not run for shops.
			if (actorID != App.game.currentHeroID)
			{
				return;
			}
			ClientEvents.SendEvent("open_shop", new ShopParams
			{
				shopName	= _ShopName,
				npcName		= _NPCName,
				npcIcon		= _NPCIcon,
				allowUpgrade = _AllowUpgrades,
				allowSell	= _AllowSell
			});
		}
	}
}
