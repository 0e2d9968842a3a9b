/*
 * Fills the end-of-level window: location name and image, one exit message chosen from the next
 * level and the current location, a fresh set of loot slots, the secret count, and the co-op
 * players' exit agreement. ManualUpdate redraws only the player markers.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel;
using pellavel.unity;
using rpg.game;

namespace rpg.ui
{

	public class LevelCompleteWindow : Window
	{
		#pragma warning disable 649
		[SerializeField] Text _LocationName;
		[SerializeField] Image _LocationImage;
		[SerializeField] Button _ButtonExit;
		[SerializeField] RectTransform _Slots;
		[SerializeField] GameObject _SecretsPanel;
		[SerializeField] Text _SecretAmount;

		[SerializeField] GameObject _ExitToMap;
		[SerializeField] GameObject _EnterDungeon;
		[SerializeField] GameObject _ExitDungeon;
		[SerializeField] GameObject _NextDungeon;
		[SerializeField] GameObject _NoLoot;
		[SerializeField] GameObject _AllScecretsFound;

		[SerializeField] Player[] _Players;
		#pragma warning restore 649

		[System.Serializable] class Player
		{
			public GameObject _PlayerObject;
			public GameObject _ExitSign;
		}

		public void Init(System.Collections.Generic.Dictionary<rpg.gameitem.GameItem, int> loot, string nextLevel)
		{
			_LocationName.text = Localization.GetSubstitution(App.game.currentLocationID);
			_LocationImage.sprite = ObjectCreator.CreateLocationImage(GameHelpers.GetLocationImage(App.game.currentLocationID));

			bool enterDungeon = Game.IsDungeonLevel(nextLevel);
			bool exitToMap = nextLevel == "level_map";
			bool inDungeon = Game.IsDungeonLevel(App.game.currentLocationID);

			_ExitToMap.SetActive(exitToMap);
			// Only one message can show: map exit wins, then entering a dungeon from outside,
			// leaving one, or going on to another; outside a dungeon going to a non-dungeon level
			// shows none.
			_EnterDungeon.SetActive(!exitToMap && !inDungeon && enterDungeon);
			_ExitDungeon.SetActive(!exitToMap && inDungeon && !enterDungeon);
			_NextDungeon.SetActive(!exitToMap && inDungeon && enterDungeon);
			_NoLoot.SetActive(loot.Count == 0);

			// Removes the previous loot slots but skips the NoLoot object so it survives.
			_Slots.ForEach<Transform>(s => 
			{
				if (_NoLoot.transform != s)
				{
					ObjectHelper.Destroy(s);
				}
			});

			foreach (var item in loot)
			{
				UIItem ui = ObjectCreator.CreateSlotItem();
				ui.Init(null, item.Key, item.Value);

				UISlot slot = ObjectCreator.CreateSlot();
				slot.SetSlotType(UISlot.SlotType.NonInteractable);
				slot.transform.SetParent(_Slots, false);
				slot.SetItem(ui);
			}

			int locationSecrets, foundSecrets;
			GameHelpers.GetSecrets(out locationSecrets, out foundSecrets);

			// client only has info about secrets how many of them are found
			// client doesn't know how many secrets are in the location
			if (!App.isMaster && App.isCoop)
			{
				locationSecrets = App.coop.locationData.secretCount;
				foundSecrets = App.coop.locationData.secretsFound;
			}

			// Example: 3 of 3 found shows the banner; a location with 0 secrets never shows it.
			_AllScecretsFound.SetActive(locationSecrets > 0 && foundSecrets >= locationSecrets);

			if (locationSecrets == 0)
			{
				_SecretsPanel.SetActive(false);
			}
			else
			{
				// Example: "2 / 5".
				_SecretAmount.text = foundSecrets.ToString() + " / " + locationSecrets;
			}

			UpdatePlayers();
		}

		public override void ManualUpdate(float dt)
		{
			UpdatePlayers();
		}

		void UpdatePlayers()
		{
			// Everything is hidden first, so players who left disappear.
			_Players.ForEach(p => p._PlayerObject.SetActive(false));

			if (!App.isCoop)
			{
				return;
			}

			foreach (var item in App.coop.players)
			{
				// coopID indexes _Players directly and must be below its length.
				Player p = _Players[item.coopID];
				p._PlayerObject.SetActive(true);
				p._ExitSign.SetActive(item.agreedToExit);
			}
		}
	}
}
