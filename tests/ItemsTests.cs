using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>The hero's things through the HUD's windows: inventory, shop, skills, the level map.</summary>
	public class ItemsTests
	{
		/// <summary>I opens the inventory; equip, drag-swap, unequip, use, quick-panel assignment and its key, drop reach the hero's backpack; the dropped item flies off and waits to be walked to.</summary>
		[Fact]
		public void Inventory_EquipSwapUseQuickPanelDrop()
		{
			var hero = InCamp();
			var shovel = Give(hero, "weapon_shovel", 1);
			var potion = Give(hero, "item_potion_small", 2);
			var hint = Get<GameObject>(GameFlow.hud, "_ToggleInventoryEffect");
			hint.SetActive(false);
			var better = (Weapon)GameItemManager.CreateGameItem("weapon_shovel");
			better.SetUpgradeIndex(Weapon.UPGRADE_PARAMETER_NAME, 1);	// damage 8 over the equipped 5
			Assert.True(hero.PutToBackpack(better, 1));
			GameHost.Frames(1);
			Assert.True(hint.activeSelf);	// a better weapon picked up lights the inventory button's hint
			hero.SetHealth(10);
			Key(KeyCode.I);
			var inv = Get<UIInventory>(GameFlow.hud, "_Inventory");
			Assert.True(inv.open);
			var slots = Get<List<UISlot>>(inv, "m_inventorySlots");
			int s = hero.backpack.GetSlotIndex(shovel.instanceID), p = hero.backpack.GetSlotIndex(potion.instanceID);

			slots[s].OnPress();	// the slot's button opens the item window; its Equip button
			inv.Equip();
			GameHost.Frames(2);
			Assert.Same(shovel, hero.weapon);

			// the shovel dragged onto slot 10: the backpack swaps, the shovel stays equipped
			((IDropHandler)slots[10]).OnDrop(new PointerEventData(EventSystem.current) { pointerDrag = slots[s].item.gameObject });
			GameHost.Frames(2);
			Assert.Equal(10, hero.backpack.GetSlotIndex(shovel.instanceID));
			Assert.Same(shovel, hero.weapon);
			slots[10].OnPress();
			inv.Unequip();
			GameHost.Frames(2);
			Assert.NotSame(shovel, hero.weapon);

			slots[p].OnPress();
			inv.Use();
			GameHost.Frames(2);
			Assert.Equal(40, hero.health);
			Assert.Equal(1, hero.backpack.GetAmount(potion.instanceID));
			// the item window's quick-panel slot 1 takes the potion; closed, key 4 (quick panel 1) drinks it
			var panel = Get<rpg.ui.QuickPanel>(Get<InventoryItemWindow>(inv, "_InventoryItemWindow"), "_QuickPanel");
			panel.slots[0].OnPress();
			GameHost.Frames(2);
			Assert.Equal(potion.instanceID, hero.quickPanel.GetItem(0));
			Assert.Equal(potion.instanceID, panel.slots[0].item.gameItem.instanceID);
			Key(KeyCode.I);
			Assert.False(inv.open);
			Key(KeyCode.Alpha4);
			Assert.Equal(70, hero.health);
			Assert.False(hero.backpack.HasItem(potion.instanceID));

			Key(KeyCode.I);
			var weaponSlot = Get<UISlot>(inv, "_WeaponSlot");	// the shovel dragged onto the weapon slot is equipped and shown there
			((IDropHandler)weaponSlot).OnDrop(new PointerEventData(EventSystem.current) { pointerDrag = slots[10].item.gameObject });
			GameHost.Frames(2);
			Assert.Same(shovel, hero.weapon);
			Assert.Same(shovel, weaponSlot.item.gameItem);
			slots[10].OnPress();
			inv.Drop();
			GameHost.Frames(2);
			Assert.False(hero.backpack.HasItem(shovel.instanceID));
			// the drop flies up and lands 1-1.5 away, out of the hero's reach until the hero walks to it
			var drop = App.game.GetCurrentLocation().GetAllLocationObjects().Single(o => o.behavior is rpg.location.Drop && ((rpg.location.Drop)o.behavior).dropItem == shovel);
			var flying = rpg.gameobject.GameItemObject.GetByLOID(drop.loid).transform;
			Key(KeyCode.I);	// the open inventory pauses the game
			GameHost.Frames(20);
			Assert.True(flying.position.y > 1f);
			GameHost.Frames(60);
			Assert.False(hero.backpack.HasItem(shovel.instanceID));
			GameFlow.gameplay.hero.transform.position = new Vector3(flying.position.x, 0, flying.position.z);
			GameHost.Frames(3);
			Assert.True(hero.backpack.HasItem(shovel.instanceID));
		}

		/// <summary>The smith's interaction opens its shop; buy (too little money takes nothing), sell at 30 % or 20 %, upgrade, sell the upgraded item for all its price.</summary>
		[Fact]
		public void Shop_BuySellUpgrade_TooLittleMoneyBuysNothing()
		{
			var hero = InCamp();
			var shovel = Give(hero, "weapon_shovel", 1);
			var hat = Give(hero, "hat_cap", 1);
			Give(hero, "item_potion_small", 1);
			Give(hero, "item_sc", 10);
			QHEvents.SendA2M_Interact(hero.instanceID, "shop_smith");	// as the action key by the smith
			GameHost.Frames(3);
			var shop = Get<ShopWindow>(GameFlow.hud, "_ShopWindow");
			Assert.True(shop.open);

			Slot(shop, "_BuySlots", "hat_cap").DoAction();	// 15 coins, 10 in the backpack
			GameHost.Frames(2);
			Assert.Equal(10, Coins(hero));
			Assert.Equal(1, Hats(hero));
			Give(hero, "item_sc", 20);
			Slot(shop, "_BuySlots", "hat_cap").DoAction();
			GameHost.Frames(2);
			Assert.Equal(15, Coins(hero));
			Assert.Equal(2, Hats(hero));
			Assert.Equal(2, Slots(shop, "_SellSlots").Count(t => t.gameItem.itemID == "hat_cap"));	// the bought hat is offered for sale

			Slots(shop, "_SellSlots").Single(t => t.gameItem.itemID == "hat_cap" && t.gameItem != hat).Sell();	// the bought hat's new slot; the smith stocks hats: 30 % of 15
			GameHost.Frames(2);
			Assert.Equal(20, Coins(hero));
			Assert.Equal(1, Hats(hero));
			Assert.Single(Slots(shop, "_SellSlots"), t => t.gameItem.itemID == "hat_cap");
			Slot(shop, "_SellSlots", "item_potion_small").Sell();	// not stocked: 20 % of 15
			GameHost.Frames(2);
			Assert.Equal(23, Coins(hero));

			Give(hero, "item_sc", 17);
			Give(hero, "item_wood", 5);
			Slot(shop, "_UpgradeSlots", shovel.instanceID).Upgrade();	// level 2: 40 coins and 5 wood
			GameHost.Frames(2);
			Assert.Equal(0, Coins(hero));
			Assert.Equal(0, hero.backpack.GetAmount("item_wood"));
			Assert.Equal(8, ((Weapon)shovel).damage);
			Assert.Null(Slot(shop, "_UpgradeSlots", shovel.instanceID).price);	// no level 3 to offer
			Slot(shop, "_SellSlots", shovel.instanceID).Sell();	// 30 % of both levels: 60 coins and 5 wood at 2
			GameHost.Frames(2);
			Assert.Equal(21, Coins(hero));
		}

		/// <summary>C opens the skills; the skill window's upgrade is refused below the hero level or the cost, then learns; a quick slot takes it.</summary>
		[Fact]
		public void SkillUpgrade_RefusedTooLowOrTooPoor_ThenLearnedAndAssigned()
		{
			var hero = InCamp();	// level 1
			Give(hero, "item_sc", 5);
			Key(KeyCode.C);
			var skills = Get<UISkills>(GameFlow.hud, "_Skills");
			Assert.True(skills.open);
			var slots = Get<Transform>(skills, "_Skills").GetComponentsInChildren<UIHeroSkillSlot>();	// RoundAttack, Aura, PowerAttack, Freeze
			slots[0].UI_OnClick();	// RoundAttack: hero level 1, 10 coins
			var window = Get<SkillWindow>(skills, "_SkillWindow");
			var skill = hero.GetSkill(rpg.gameitem.Hero.SkillType.RoundAttack);
			window.UI_UpgradeSkill();	// 5 coins
			GameHost.Frames(2);
			Assert.Equal(0, skill.skillLevel);
			Give(hero, "item_sc", 35);
			window.UI_UpgradeSkill();
			GameHost.Frames(2);
			Assert.Equal(1, skill.skillLevel);
			Assert.Equal(30, Coins(hero));
			Assert.Equal("1", Get<Text>(window, "_SkillLevel").text);
			window.UI_UpgradeSkill();	// level 2 of the skill wants hero level 2
			GameHost.Frames(2);
			Assert.Equal(1, skill.skillLevel);
			Assert.Equal(30, Coins(hero));

			var panel = Get<rpg.ui.QuickPanel>(window, "_QuickPanel");
			Assert.Equal(rpg.gameitem.Hero.SkillType.RoundAttack, hero.GetQuickSkill(0));	// a first learned skill takes a free slot
			panel.skillSlots[2].OnPress();
			GameHost.Frames(2);
			Assert.Equal(2, hero.GetQuickSkillIndex(rpg.gameitem.Hero.SkillType.RoundAttack));
			Assert.Equal(rpg.gameitem.Hero.SkillType.RoundAttack, panel.skillSlots[2].skillType);
			Assert.True(panel.skillSlots[0].empty);

			// level 2: Aura (20 coins, 1 crystal) after RoundAttack, then Freeze (30 coins) after Aura, each from its slot
			hero.AddExperience(120);
			Give(hero, "item_sc", 20);
			Give(hero, "item_hc", 1);
			foreach (var slot in new[] { slots[1], slots[3] })
			{
				slot.UI_OnClick();
				window.UI_UpgradeSkill();
				GameHost.Frames(2);
				Assert.Equal(1, hero.GetSkill(slot.skillType).skillLevel);
			}
			Assert.Equal(0, Coins(hero));
			panel.skillSlots[2].OnPress();	// Freeze's window: quick slot 3
			GameHost.Frames(2);
			Assert.Equal(rpg.gameitem.Hero.SkillType.Freeze, hero.GetQuickSkill(2));
			Assert.Equal(rpg.gameitem.Hero.SkillType.Aura, hero.GetQuickSkill(0));

			Give(hero, "item_sc", 30);	// RoundAttack's level 2 (value 15) comes back with the continued save
			slots[0].UI_OnClick();
			window.UI_UpgradeSkill();
			GameHost.Frames(2);
			GameFlow.EnterLocation("level_camp");	// saved on the way
			GameFlow.Slots(GameFlow.StartAgain()).GetChild(0).GetComponent<GameSlot>().UI_OnButton();
			GameFlow.WaitForPlay("level_camp");
			Assert.Equal(15f, App.game.currentHero.GetSkill(rpg.gameitem.Hero.SkillType.RoundAttack).value);
		}

		/// <summary>M renders the camp's map with markers for the hero, the NPC, the exit, the door, the torch and the treasure; the torch task's pointer marks the torch.</summary>
		[Fact]
		public void LevelMap_MarkersAndTaskPointer()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			App.LoadLevel("level_camp", "resurrect_pos");
			GameFlow.RunUntil(() => SceneManager.GetActiveScene().name == "level_camp" && UnityEngine.Object.FindObjectOfType<Level>(), "the camp's scene");
			Get<BoxCollider>(UnityEngine.Object.FindObjectOfType<Level>(), "_MapRenderBound").size = new Vector3(40, 10, 40);	// the scene's map area
			var hero = GameFlow.WaitForPlay("level_camp");
			hero.transform.position = new Vector3(4, 0, 2);
			Key(KeyCode.M);
			var map = Get<UIMap>(GameFlow.hud, "_Map");
			Assert.True(map.open);
			Assert.Equal(1024, Get<RawImage>(map, "_Map").texture.width);

			// the map is 100 units for the level's 40: a world point (x, z) shows at 2.5 (x, z)
			Func<string, Vector3> at = id => App.game.location.GetObject(id).transform.position.asVector.To2D() * 2.5f;
			Action<string, string> shown = (marker, id) => Assert.Contains(Get<RectTransform>(map, marker).parent.Cast<Transform>(),
				t => t.gameObject.activeSelf && t != Get<RectTransform>(map, marker) && t.name.StartsWith(marker) && t.localPosition == at(id));
			shown("_NPCNewQuestMarker", "npc_elder");	// the elder has a quest to give
			shown("_ExitMarker", "exit_map");
			shown("_DoorMarker", "door_house");
			shown("_TorchMarker", "torch_1");
			shown("_TreasureMarker", "treasure_1");
			Assert.True(Get<RectTransform>(map, "_HeroMarker").gameObject.activeSelf);
			Assert.Equal(at(hero.loid), Get<RectTransform>(map, "_HeroMarker").localPosition);
			Assert.False(Get<RectTransform>(map, "_TaskMarker").gameObject.activeSelf);	// no task yet
			Key(KeyCode.M);

			// the elder's torch task (its quest points at its tasks) puts the task marker at the torch
			QHEvents.SendA2M_Interact(hero.loid, "npc_elder");	// as the action key by the elder
			for (int i = 0; i < 2; i++)	// his two speeches
			{
				GameHost.Frames(3);
				Get<Dialog>(GameFlow.hud, "_NPCDialog").Next();
			}
			GameHost.Frames(3);
			Key(KeyCode.M);
			Assert.True(Get<RectTransform>(map, "_TaskMarker").gameObject.activeSelf);
			Assert.Equal(at("torch_1"), Get<RectTransform>(map, "_TaskMarker").localPosition);
		}

		static IEnumerable<ShopSlot> Slots(ShopWindow shop, string list)
		{
			return Get<RectTransform>(shop, list).Cast<Transform>().Select(t => t.GetComponent<ShopSlot>()).Where(t => t);
		}

		/// <summary>The slot of that instance, else the first of that item.</summary>
		static ShopSlot Slot(ShopWindow shop, string list, string id)
		{
			return Slots(shop, list).FirstOrDefault(t => t.gameItem.instanceID == id) ?? Slots(shop, list).First(t => t.gameItem.itemID == id);
		}

		static int Hats(rpg.gameitem.Hero hero) { return hero.backpack.slots.Count(s => !s.empty && s.item.itemID == "hat_cap"); }

		static int Coins(rpg.gameitem.Hero hero) { return hero.backpack.GetAmount("item_sc"); }

		/// <summary>New game, then the camp: the hero at its resurrect point, with the default shovel.</summary>
		static rpg.gameitem.Hero InCamp()
		{
			GameFlow.StartToMainMenu();
			GameFlow.NewGame();
			GameFlow.EnterLocation("level_camp", "resurrect_pos");
			var hero = App.game.currentHero;
			hero.PutToBackpack(GameItemManager.CreateGameItem("weapon_shovel"), 1);	// the first weapon becomes the default
			return hero;
		}

		static GameItem Give(rpg.gameitem.Hero hero, string id, int amount)
		{
			var gi = GameItemManager.CreateGameItem(id);
			Assert.True(hero.PutToBackpack(gi, amount));
			return gi;
		}

		static void Key(KeyCode key)
		{
			UnityEngine.Input.SetKey(key, true);
			GameHost.Frames(1);
			UnityEngine.Input.SetKey(key, false);
			GameHost.Frames(2);
		}

		static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
		}
	}
}
