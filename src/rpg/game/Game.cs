/*
 * Runs one game session: it tracks the registered heroes, the location that is loaded and its
 * quest system, and it reacts to gameplay events delivered through GameEvents. Init must run
 * first, because it stores the InitData that most other methods read, builds the spawn and drop
 * managers, and subscribes every handler. SetHero and AddHero then register heroes, and each hero
 * gets a HeroData with its own store, which reaches the hero's backpack through StoreStorage. A
 * location change is two steps: EnterLocation records the target and takes backpack snapshots,
 * then LoadCurrentLocation loads the location, its saved state and its quests, and places the
 * heroes. Many handlers act only on the master, while other peers mirror the object additions and
 * deletions that the master broadcasts. Update ticks the quest system and the location, watches
 * for falls, and flushes queued events.
 */
using rpg.gameitem;
using rpg.location;
using rpg.questsystem;
using System;
using System.Collections.Generic;
using System.Linq;
using pellavel;
using UnityEngine;
using Hero = rpg.gameitem.Hero;

namespace rpg.game
{
	/// <summary>
	/// Only members marked DataMember take part in data-contract serialization. Heroes, the spawn
	/// manager, the init data and the in-hands map are not among them, so they have to be supplied
	/// again through Init and SetHero.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class Game
	{
		/// <summary>
		/// All setup happens in Init, not here.
		/// </summary>
		public Game()
		{
		}
		
		/// <summary>
		/// Holds the current hero's state for the current location. Other heroes keep their state
		/// in HeroData.locState, and GetLocationState chooses between the two. ExitLocation sets
		/// this to null when the hero moves to a different location, and EnterLocation creates a
		/// fresh one.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		LocationState currentLocationState
		{ get; set; }
		
		/// <summary>
		/// Created in Init from InitData.spawnData and used only when a spawn event picks what to
		/// create.
		/// </summary>
		private SpawnManager m_spawnManager;
		/// <summary>
		/// Set by Init. AddHero, the location methods and the hand handlers all read it, so calling
		/// them before Init dereferences null.
		/// </summary>
		private InitData m_initData;
		
		public const string campLocationID = "level_camp";
		public const string mapLocationID = "level_map";
		/// <summary>
		/// When the tutorial is entered with no enter ID and it has no saved location state,
		/// EnterLocation uses tutorialLocationEnterID as the enter point.
		/// </summary>
		public const string tutorialLocationID = "level_tutorial_v2";
		public const string tutorialLocationEnterID = "enter_tutorial";
		public const string campLocationResurrectEnterID = "resurrect_pos";
		
		/// <summary>
		/// Per-hero record for one location. initialLoot is the backpack snapshot taken when the
		/// location state was created, and save is the rolling snapshot that UpdateSave refreshes.
		/// </summary>
		[System.Runtime.Serialization.DataContract]
		class LocationState
		{
			[System.Runtime.Serialization.DataContract]
			public class Save
			{
				[System.Runtime.Serialization.DataMember]
				public Dictionary<string, int> loot;
				[System.Runtime.Serialization.DataMember]
				public float health;
				/// <summary>
				/// Meaningful only while hasHeroPos is true; GetResurrectPoint checks the flag
				/// before reading it.
				/// </summary>
				[System.Runtime.Serialization.DataMember]
				public Transformation heroTrans;
				[System.Runtime.Serialization.DataMember]
				public bool hasHeroPos;
			}
			
			[System.Runtime.Serialization.DataMember]
			public Dictionary<string, int> initialLoot;
			/// <summary>
			/// Set when EnterLocation creates a fresh state. LoadCurrentLocation clears it and
			/// sends the location-enter event, so reloading the same state does not raise that
			/// event again.
			/// </summary>
			[System.Runtime.Serialization.DataMember]
			public bool entered;
			
			[System.Runtime.Serialization.DataMember]
			public Save save = new Save();
		}
		
		/// <summary>
		/// Init creates it only when it is null, and SetGameVariables swaps it only for a non-null
		/// value.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GameVariables gameVariables
		{ get; private set; }
		
		/// <summary>
		/// Kept if it already exists, but Init always re-initialises it with the drop tables from
		/// GameParamManager.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		DropManager dropManager
		{ get; set; }
		
		/// <summary>
		/// A single list of quest item IDs for the whole game, not one per hero. AddQuestItem keeps
		/// it free of duplicates.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		List<string> questItems
		{ get; set; }
		
		/// <summary>
		/// AddHero and RemoveHero keep this list and m_heroesData in step, keyed by the hero's
		/// instanceID.
		/// </summary>
		private List<Hero> m_heroes = new List<Hero>();
		
		/// <summary>
		/// Everything kept per registered hero.
		/// </summary>
		private class HeroData
		{
			public Hero hero;
			/// <summary>
			/// The hero's location state for the current location when the hero is not the current
			/// hero. It is created lazily by GetLocationState and reset to null by ExitLocation.
			/// </summary>
			public LocationState locState;
			public pellavel.store.Store store;
			/// <summary>
			/// Set by Update once a fall is detected, so that the death events are sent only once.
			/// AddHeroOnLocation clears it.
			/// </summary>
			public bool onFallDeath;
		}
		
		/// <summary>
		/// Adapts a hero's backpack to the store's storage interface. The hero's Store calls these
		/// methods while buying, selling and upgrading.
		/// </summary>
		private class StoreStorage : pellavel.store.IStoreStorage
		{
			private Hero m_hero;
			
			public StoreStorage(Hero hero)
			{
				m_hero = hero;
			}
			
			bool pellavel.store.IStoreStorage.AddGoods(string id, int amount)
			{
				// Each call creates a fresh game item from the ID and puts the whole amount into
				// the backpack with slot index -1, the same default that Game.PutToBackpack uses.
				return m_hero.PutToBackpack(GameItemManager.CreateGameItem(id), amount, -1);
			}
			
			bool pellavel.store.IStoreStorage.TakeGoods(string id, int amount)
			{
				return m_hero.TakeFromBackpack(id, amount);
			}
			
			int pellavel.store.IStoreStorage.GetGoodAmount(string id)
			{
				return m_hero.backpack.GetAmount(id);
			}
			
			pellavel.store.IGoodInstance pellavel.store.IStoreStorage.GetGoodInstance(string instanceID)
			{
				IBackpackSlot slot = m_hero.backpack.GetSlot(instanceID);
				// The slot's item is returned only if it also implements IGoodInstance; otherwise
				// the as cast yields null.
				if (!slot.empty)
					return (object)slot.item as pellavel.store.IGoodInstance;
				return null;
			}
			
			bool pellavel.store.IStoreStorage.AddGoodInstance(pellavel.store.IGoodInstance instance)
			{
				// The instance is stored as one unit. A non-GameItem instance reaches
				// PutToBackpack as null.
				return m_hero.PutToBackpack((object)instance as GameItem, 1, -1);
			}
			
			bool pellavel.store.IStoreStorage.TakeGoodInstance(string instanceID)
			{
				return m_hero.TakeFromBackpack(instanceID, 1);
			}
			
			/// <summary>
			/// No lifetime tracking: HasLifetime always answers false and SetLifetime does nothing.
			/// </summary>
			bool pellavel.store.IStoreStorage.HasLifetime(string id)
			{
				return false;
			}
			
			void pellavel.store.IStoreStorage.SetLifetime(string id)
			{
			}
		}
		
		/// <summary>
		/// Keyed by hero instanceID; GetHero, GetStore and GetLocationState all look heroes up
		/// here.
		/// </summary>
		private Dictionary<string, HeroData> m_heroesData = new Dictionary<string, HeroData>();
		
		/// <summary>
		/// Host-supplied configuration that Init stores and that later methods read.
		/// </summary>
		public class InitData
		{
			public GameMode gameMode;
			public bool master;
			/// <summary>
			/// AddHero indexes this array and enemyDamageMultiplier by heroCount - 1, so each needs
			/// at least as many entries as there are heroes.
			/// </summary>
			public float[] enemyHealthMultiplier;
			public float[] enemyDamageMultiplier;
			public float[] spawnMultiplier;
			public Hero.SkillsData skillsData;
			public pellavel.store.IStoreItems storeItems;
			public byte[] storePP;
			public ExperienceData experienceData;
			public SpawnsData spawnData;
			/// <summary>
			/// Loads a Location by location ID. It is also reloaded when a location state is taken.
			/// </summary>
			public IDataReader locationProvider;
			public IDataProvider locationStateProvider;
			/// <summary>
			/// Loads a QuestSystem by location ID, and sub-quests by "locationID.questID".
			/// </summary>
			public IDataReader questProvider;
			public IDataProvider questStateProvider;
			/// <summary>
			/// Called with a hero ID and an item ID to count items for the quest system.
			/// </summary>
			public Func<string, string, int> getItemAmount;
			/// <summary>
			/// Called with the actor ID and the item loid after something is taken into the hand.
			/// </summary>
			public Action<string, string> onTakenToHand;
		}
		
		/// <summary>
		/// Sets the mode flags first, where multiplayer is true only in Coop. It then creates the
		/// managers and the quest item list, and subscribes the handlers last.
		/// </summary>
		public void Init(InitData data)
		{
			m_initData = data;
			
			gameMode = m_initData.gameMode;
			multiplayer = m_initData.gameMode == GameMode.Coop;
			master = m_initData.master;
			
			m_spawnManager = new SpawnManager(data.spawnData);
			
			if (gameVariables == null)
				gameVariables = new GameVariables();
			
			if (dropManager == null)
				dropManager = new DropManager();
			if (questItems == null)
				questItems = new List<string>();
			
			dropManager.Init(GameParamManager.GetDropItems(), GameParamManager.GetDrops());
			
			experience = data.experienceData;
			
			InitEvents();
		}
		
		/// <summary>
		/// currentHero is set before AddHero so that currentHeroID already resolves inside it, for
		/// example when GetLocationState returns currentLocationState for this hero.
		/// </summary>
		public void SetHero(Hero hero)
		{
			currentHero = hero;
			
			AddHero(hero);
		}
		
		/// <summary>
		/// The quest system and the location advance first. The fall check runs only on the master,
		/// only on random levels and only for positive dt. A hero whose y is -5 is ignored, while
		/// -5.1 triggers Fall death and death-shown events, once per hero until AddHeroOnLocation
		/// clears onFallDeath. SendAllEvents comes last so that events queued during this tick,
		/// including the fall events, go out in the same update.
		/// </summary>
		public void Update(float dt)
		{
			if (questSystem != null)
				questSystem.Update(dt);
			if (currentLocation != null)
				currentLocation.Update(dt);
			
			if (master && currentLocationRandom && dt > 0)
			{
				foreach (var kv in m_heroesData)
				{
					if (kv.Value.onFallDeath)
						continue;
					
					var l = location.GetObject(kv.Key);
					if (l.transform.position.y > -5)
						continue;
					
					kv.Value.onFallDeath = true;
					
					QHEvents.SendS2S_Dead(kv.Key, DamageType.Fall);
					QHEvents.SendS2S_DeathShown(kv.Key, DamageType.Fall);
				}
			}
			GameEvents.SendAllEvents();
		}
		
		public Location GetCurrentLocation()
		{
			return currentLocation;
		}
		
		/// <summary>
		/// Returns false when the hero is unknown, the skill is unavailable or missing, there is no
		/// next level, or the next level's hero_level is above currentHero.level. It also returns
		/// false when any upgradeCost entry exceeds what the backpack holds: a cost of ore 3
		/// against 2 ore in the backpack fails.
		/// </summary>
		public bool CanUpgradeHeroSkill(string heroID, Hero.SkillType skillType)
		{
			Hero hero = GetHero(heroID);
			if (!hero)
				return false;
			if (!hero.IsSkillAvailable(skillType))
				return false;
			Hero.ISkill s = hero.GetSkill(skillType);
			if (s == null)
				return false;
			
			Hero.SkillsData.Skill.SkillLevelParams nextParams = s.GetNextLevelParams();
			if (nextParams == null || currentHero.level < nextParams.hero_level)
				return false;
			
			foreach (var cost in nextParams.upgradeCost)
			{
				if (hero.backpack.GetAmount(cost.Key) < cost.Value)
					return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Refreshes the hero's save snapshot: loot and health every time, and position only when
		/// updateHeroPos is true. Position is read from the hero's location object, so that case
		/// needs the hero to be on the loaded location.
		/// </summary>
		public void UpdateSave(string heroID, bool updateHeroPos)
		{
			Hero hero = GetHero(heroID);
			if (!hero)
				return;
			
			LocationState.Save save = GetLocationState(heroID).save;
			save.loot = GetHeroLoot(heroID);
			
			save.health = hero.health;
			
			if (updateHeroPos)
			{
				save.heroTrans = GetHeroTransform(heroID).asTransformation;
				save.hasHeroPos = true;
			}
		}
		
		/// <summary>
		/// With the flag cleared, GetResurrectPoint falls back to the enter object or the start
		/// position.
		/// </summary>
		public void ClearHeroSavePos(string heroID)
		{
			GetLocationState(heroID).save.hasHeroPos = false;
		}
		
		/// <summary>
		/// Logs the message as "Game.&lt;func&gt;:&lt;error&gt;".
		/// </summary>
		private void Error(string func, string error)
		{
			LOG.Error("Game." + func + ":" + error);
		}
		
		#region events
		
		/// <summary>
		/// Registers one handler per event type. Each lambda receives the subscribed Game as me, so
		/// the handler runs on that instance.
		/// </summary>
		public void InitEvents()
		{
			GameEvents.SubscribeForEvent(QHEventType.M2M_Drop, this, (Game me, IEvent e) => { me.OnM2M_Drop(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_DropFromBackpack, this, (Game me, IEvent e) => { me.OnS2S_DropFromBackpack(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.M2M_Spawn, this, (Game me, IEvent e) => { me.OnM2M_Spawn(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.A2A_Die, this, (Game me, IEvent e) => { me.OnA2A_Die(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_DeathShown, this, (Game me, IEvent e) => { me.OnS2S_DeathShown(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.A2M_PickItem, this, (Game me, IEvent e) => { me.OnA2M_PickItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2P_ItemPicked, this, (Game me, IEvent e) => { me.OnM2P_ItemPicked(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.S2S_EquipItem, this, (Game me, IEvent e) => { me.OnS2S_EquipItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_UnequipItem, this, (Game me, IEvent e) => { me.OnS2S_UnequipItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2O_ItemEquipped, this, (Game me, IEvent e) => { me.OnA2O_ItemEquipped(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_UseItem, this, (Game me, IEvent e) => { me.OnS2S_UseItem(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.S2S_BuyItem, this, (Game me, IEvent e) => { me.OnS2S_BuyItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_SellItem, this, (Game me, IEvent e) => { me.OnS2S_SellItem(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.M2P_PutToBackpack, this, (Game me, IEvent e) => { me.OnM2P_PutToBackpack(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2P_TakeFromBackpack, this, (Game me, IEvent e) => { me.OnM2P_TakeFromBackpack(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.M2O_Resurrected, this, (Game me, IEvent e) => { me.OnM2O_Resurrected(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.S2S_UpgradeItem, this, (Game me, IEvent e) => { me.OnS2S_UpgradeItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_SwapBackpackSlots, this, (Game me, IEvent e) => { me.OnS2S_BackpackSwapSlots(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.S2S_SetQuickPanelItem, this, (Game me, IEvent e) => { me.OnS2S_SetQuickPanelSlot(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_SetQuickPanelSkill, this, (Game me, IEvent e) => { me.OnS2S_SetQuickPanelSkill(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.A2M_TakeToHand, this, (Game me, IEvent e) => { me.OnA2M_TakeToHand(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2M_TakeToHandFromBackpack, this, (Game me, IEvent e) => { me.OnA2M_TakeToHandFromBackpack(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2M_DropFromHand, this, (Game me, IEvent e) => { me.OnA2M_DropFromHand(e.receiver, e.asString); });
			GameEvents.SubscribeForEvent(QHEventType.A2O_ItemDropped, this, (Game me, IEvent e) => { me.OnA2O_ItemDropped(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_GameItemAdded, this, (Game me, IEvent e) => { me.OnM2A_GameItemAdded(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2A_GameItemDeleted, this, (Game me, IEvent e) => { me.OnM2A_GameItemDeleted(e); });
			
			// The event data is cast straight to string as the level ID to open.
			GameEvents.SubscribeForEvent(QHEventType.M2A_OpenLocation, this, (Game me, IEvent e) => { me.gameVariables.OpenLevel((string)e.data); });
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_AddExperience, this, (Game me, IEvent e) => { me.OnM2A_AddExperience(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2M_QuestAddExperience, this, (Game me, IEvent e) => { me.OnM2M_QuestAddExperience(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2A_GiveQuestItem, this, (Game me, IEvent e) => { me.OnM2A_GiveQuestItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2A_TakeQuestItem, this, (Game me, IEvent e) => { me.OnM2A_TakeQuestItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2M_StartDialog, this, (Game me, IEvent e) => { me.OnM2M_StartDialog(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2M_NextDialog, this, (Game me, IEvent e) => { me.OnA2M_NextDialog(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogEnd, this, (Game me, IEvent e) => { me.OnM2A_DialogEnd(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2M_DialogGiveItem, this, (Game me, IEvent e) => { me.OnM2M_DialogGiveItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2M_DialogTakeItem, this, (Game me, IEvent e) => { me.OnM2M_DialogTakeItem(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2M_SetQuestVariable, this, (Game me, IEvent e) => { me.OnM2M_SetQuestVariable(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_Transform, this, (Game me, IEvent e) => { me.OnM2ATransform(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2A_Activate, this, (Game me, IEvent e) => { me.OnM2A_Activate(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2A_Heal, this, (Game me, IEvent e) => { me.OnA2A_Heal(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2A_Hit, this, (Game me, IEvent e) => { me.OnA2A_Hit(e); });
			GameEvents.SubscribeForEvent(QHEventType.M2A_Exploded, this, (Game me, IEvent e) => { me.OnM2A_Exploded(e); });
			GameEvents.SubscribeForEvent(QHEventType.A2A_Freeze, this, (Game me, IEvent e) => { me.OnA2AFreeze(e); });
			
			// The quest flag tells the two interact events apart. Quest interactions act for the
			// dialog hero or the current hero and skip the actor checks.
			GameEvents.SubscribeForEvent(QHEventType.A2M_Interact, this, (Game me, IEvent e) => { me.OnA2M_Interact(e, false); });
			GameEvents.SubscribeForEvent(QHEventType.A2M_QuestInteract, this, (Game me, IEvent e) => { me.OnA2M_Interact(e, true); });
			GameEvents.SubscribeForEvent(QHEventType.A2M_StopInteraction, this, (Game me, IEvent e) => { me.OnA2M_StopInteraction(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.S2S_UpgradeHeroSkill, this, (Game me, IEvent e) => { me.OnS2S_UpgradeHeroSkill(e); });
			GameEvents.SubscribeForEvent(QHEventType.S2S_UseHeroPoint, this, (Game me, IEvent e) => { me.OnS2S_UseHeroPoint(e); });
			
			GameEvents.SubscribeForEvent(QHEventType.A2A_Dig, this, (Game me, IEvent e) => { me.OnA2A_Dig(e); });
		}
		
		/// <summary>
		/// The received damage is computed by the target, and S2S_Damaged is sent with that value
		/// before any capping. A hero that is not the current hero is never killed here: with
		/// health 10 and damage 15 the damage is cut to 9, and with health 1 it becomes 0 and
		/// nothing is applied. For every other target, a death sends A2A_Die, and on the master a
		/// killed enemy also sends its experience to the attacker (e.receiver).
		/// </summary>
		void OnA2A_Hit(IEvent e)
		{
			if (!onLocation)
				return;
			
			QHEvents.HitParams p = e.As<QHEvents.HitParams>();
			if (p == null)
				return;
			
			ILocationObject o = location.GetObject(p.target);
			if (o == null)
				return;
			
			ITarget t = o.behavior as ITarget;
			if (t == null || !t.alive)
				return;
			
			float damage = t.CalculateReceivedDamage(p.damage, p.damageType);
			if (damage <= 0)
				return;
			
			QHEvents.SendS2S_Damaged(p.target, new QHEvents.DamageParams()
				{
					damageType = p.damageType,
					attacker = e.receiver,
					damage = damage,
					pushBackImpulse = p.pushBackImpulse
				});
			
			if (o.behaviorType == BehaviorType.Hero && o.loid != currentHeroID)
			{
				// Only the local peer applies lethal damage to its own hero; remote heroes keep at
				// least 1 health here.
				if (damage >= t.health)
				{
					damage = t.health - 1;
					if (damage <= 0)
						return;
				}
				t.OnDamage(damage, p.damageType);
			}
			else
			{
				t.OnDamage(damage, p.damageType);
				
				if (!t.alive)
				{
					QHEvents.SendA2A_Die(p.target, p.damageType);
					if (master && o.gameItem.type == GameItem.Type.Enemy)
					{
						QHEvents.SendM2A_AddExperience(e.receiver, o.gameItem.asEnemy.experience);
					}
				}
			}
		}
		
		/// <summary>
		/// A target that is still alive is finished with twice its health as damage, and the Dead
		/// event is sent for any target. Only the current hero then drops loot: each non-quest slot
		/// gives up what exceeds the save.loot baseline. For example, 5 potions against a baseline
		/// of 3 takes 2 and drops them as one stack at the hero's position. Each dropped stack gets
		/// the next drop index.
		/// </summary>
		void OnA2A_Die(IEvent e)
		{
			if (!onLocation)
				return;
			
			ILocationObject lo = location.GetObject(e.receiver);
			if (lo == null)
				return;
			
			ITarget t = lo.behavior as ITarget;
			if (t == null)
				return;
			
			DamageType type = e.As<DamageType>();
			
			if (t.alive)
				t.OnDamage(t.health * 2, type);
			
			QHEvents.SendS2S_Dead(e.receiver, type);
			
			if (e.receiver != currentHeroID)
				return;
			
			LocationState locState = GetLocationState(currentHeroID);
			
			Position position = GetHeroTransform(currentHeroID).position;
			
			int dropIndex = 0;
			
			IBackpackSlot[] slots = currentHero.backpack.slots;
			foreach (IBackpackSlot s in slots)
			{
				if (s.empty || IsQuestItem(s.item))
					continue;
				
				int lootAmount;
				locState.save.loot.TryGetValue(s.item.instanceID, out lootAmount);
				
				int extraAmount = s.amount - lootAmount;
				if (extraAmount <= 0)
					continue;
				
				GameItem gi = s.item;
				
				currentHero.TakeFromBackpack(gi.instanceID, extraAmount);
				
				DropGameItem(currentHeroID, gi, extraAmount, position, playSound: true, dropIndex: (dropIndex++));
			}
		}
		
		/// <summary>
		/// Non-master peers only delete the object locally. On the master, non-hero objects are
		/// deleted, and heroes go on only if they are dead or fell. A grave is placed unless the
		/// death was a fall. In multiplayer the hero is then removed, re-added at the resurrect
		/// point, and its health is broadcast.
		/// </summary>
		void OnS2S_DeathShown(IEvent e)
		{
			if (!onLocation)
				return;
			
			if (!location.Exist(e.receiver))
				return;
			
			if (!master)
			{
				currentLocation.DeleteObject(e.receiver);
				return;
			}
			
			ILocationObject lo = location.GetObject(e.receiver);
			
			if (lo == null)
				return;
			
			if (lo.behaviorType != BehaviorType.Hero)
			{
				currentLocation.DeleteObject(e.receiver);
				return;
			}
			
			DamageType type = e.As<DamageType>();
			
			Hero hero = GetHero(e.receiver);
			
			if (!hero || (hero.alive && type != DamageType.Fall))
				return;
			
			if (type != DamageType.Fall)
				CreateHeroGrave(lo.transform);
			
			if (multiplayer)
			{
				RemoveFromLocation(hero.instanceID);
				AddHeroOnLocation(hero, GetResurrectPoint(hero.instanceID));
				QHEvents.SendM2O_Resurrected(e.receiver, hero.health);
			}
		}
		
		/// <summary>
		/// Only the master removes the exploded object; other peers receive the deletion broadcast
		/// that RemoveFromLocation sends.
		/// </summary>
		void OnM2A_Exploded(IEvent e)
		{
			if (!onLocation || !master)
				return;
			
			RemoveFromLocation(e.receiver);
		}
		
		/// <summary>
		/// The receiver is the freezer and the event string is the target. Nothing happens when the
		/// freeze duration is not positive or the target is dead.
		/// </summary>
		void OnA2AFreeze(IEvent e)
		{
			if (!onLocation)
				return;
			
			IFreezer f = location.GetBehavior<IFreezer>(e.receiver);
			if (f == null)
				return;
			
			float duration = f.GetFreezeDuration();
			if (duration <= 0)
				return;
			
			string targetID = e.asString;
			
			ITarget t = location.GetBehavior<ITarget>(targetID);
			if (t == null || !t.alive)
				return;
			
			QHEvents.S2S_SendFrozen(targetID, duration);
			t.OnFreeze(duration);
		}
		
		/// <summary>
		/// Runs only on the master. The item exchange is not applied directly but requested through
		/// backpack events addressed to the hero: one needed item is taken and one give item is
		/// added. A healing point is set to the hero's missing health before Interact, so max
		/// health 100 and health 60 gives 40. The interaction is broadcast last.
		/// </summary>
		void OnA2M_Interact(IEvent e, bool quest)
		{
			if (!onLocation || !master)
				return;
			
			string loid = e.asString;
			
			string heroID;
			
			// Quest interactions use the dialog hero while a dialog is open, and the current hero
			// otherwise.
			if (quest)
				heroID = onDialog ? currentDialogHeroID : currentHeroID;
			else
			{
				heroID = e.receiver;
				
				ILocationObject po = location.GetObject(e.receiver);
				if (po == null || !po.active)
					return;
				
				IActor actor = po.behavior as IActor;
				if (actor == null)
					return;
			}
			
			ILocationObject o = location.GetObject(loid);
			if (o == null || !o.active)
				return;
			
			IInteractable i = o.behavior.asInteractable;
			if (i == null || !i.availableForInteraction)
				return;
			
			Hero h = GetHero(heroID);
			if (!(bool)h)
				return;
			
			rpg.gameitem.Interactable gi = o.gameItem.asInteractable;
			
			if (gi)
			{
				if (!String.IsNullOrEmpty(gi.neededItem))
					QHEvents.SendM2P_TakeFromBackpack(h.instanceID, new QHEvents.TakeFromBackpackParams()
					                                  {
					                                  	entityID = gi.neededItem,
					                                  	amount = 1,
					                                  });
				
				if (!String.IsNullOrEmpty(gi.giveItem))
					QHEvents.SendM2P_PutToBackpack(h.instanceID, QHEvents.PutToBackpackParams.Create(GameItemManager.CreateGameItem(gi.giveItem), 1));
			}
			
			Interactable_HealingPoint hp = i as Interactable_HealingPoint;
			if (hp)
				hp.healAmount = h.maxHealth - h.health;
			
			i.Interact(heroID);
			
			QHEvents.SendS2S_OnInteraction(loid, heroID);
		}
		
		/// <summary>
		/// Runs only on the master. It needs the actor object to exist and the target to be active
		/// and interactable before it stops the interaction and broadcasts that.
		/// </summary>
		void OnA2M_StopInteraction(IEvent e)
		{
			if (!onLocation || !master)
				return;
			
			string loid = e.asString;
			
			string heroID = e.receiver;
			
			ILocationObject actorObject = location.GetObject(e.receiver);
			if (actorObject == null)
				return;
			
			ILocationObject targetObject = location.GetObject(loid);
			if (targetObject == null || !targetObject.active)
				return;
			
			IInteractable i = targetObject.behavior.asInteractable;
			if (i == null)
				return;
			
			i.StopInteraction();
			
			QHEvents.SendS2S_InteractionStopped(loid, heroID);
		}
		
		/// <summary>
		/// The next-level params are captured before UpgradeSkill, so the costs charged are the
		/// ones CanUpgradeHeroSkill checked. Costs are taken only after the upgrade succeeds.
		/// </summary>
		void OnS2S_UpgradeHeroSkill(IEvent e)
		{
			Hero.SkillType t = e.As<Hero.SkillType>();
			if (!CanUpgradeHeroSkill(currentHeroID, t))
				return;
			
			Hero.ISkill s = currentHero.GetSkill(t);
			
			Hero.SkillsData.Skill.SkillLevelParams nextParams = s.GetNextLevelParams();
			
			if (!currentHero.UpgradeSkill(t))
				return;
			
			foreach (var cost in nextParams.upgradeCost)
			{
				currentHero.TakeFromBackpack(cost.Key, cost.Value);
			}
			
			QHEvents.SendS2S_HeroSkillUpgraded(currentHeroID, t);
		}
		
		/// <summary>
		/// The event is broadcast only when UsePoint succeeds.
		/// </summary>
		void OnS2S_UseHeroPoint(IEvent e)
		{
			Hero h = GetHero(e.receiver);
			if (!h)
				return;
			
			Hero.PointType t = e.As<Hero.PointType>();
			
			if (h.UsePoint(t))
				QHEvents.SendS2S_HeroPointUsed(e.receiver, t);
		}
		
		void OnA2A_Dig(IEvent e)
		{
			
		}
		
		void OnM2ATransform(IEvent e)
		{
			if (!onLocation)
				return;
			
			Transformation t = e.As<Transformation>();
			
			currentLocation.SetObjectState_Transform(e.receiver, t);
		}
		
		void OnM2A_Activate(IEvent e)
		{
			if (!onLocation)
				return;
			
			currentLocation.SetObjectState_Active(e.receiver, e.asBool);
		}
		
		/// <summary>
		/// If healing leaves the hero not alive, a death is sent with Poison as the cause, as
		/// OnS2S_UseItem does.
		/// </summary>
		void OnA2A_Heal(IEvent e)
		{
			Hero h = GetHero(e.receiver);
			if (!h)
				return;
			
			h.Heal(e.asFloat);
			
			if (!h.alive)
				QHEvents.SendA2A_Die(h.instanceID, DamageType.Poison);
		}
		
		/// <summary>
		/// Runs only on the master. As a worked case for the sound rule, a drop of coin 2 totals 2
		/// and plays no sound, while coin 2 plus gem 1 totals 3 and does.
		/// </summary>
		void OnM2M_Drop(IEvent e)
		{
			if (!onLocation || !master)
				return;
			
			QHEvents.DropParams p = e.As<QHEvents.DropParams>();
			if (p == null)
				return;
			
			Dictionary<string, int> drops = dropManager.Drop(p.dropID);
			if (drops == null || drops.Count == 0)
				return;
			
			int totalAmount = 0;
			drops.Values.ForEach((amount) => { totalAmount += amount; });
			
			
			// Drops of more than 2 items in all play the drop sound; each item drops singly with
			// its own sequence index.
			bool playSound = totalAmount > 2;
			
			int dropIndex = 0;
			
			foreach (var kv in drops)
			{
				for (int i = 0; i < kv.Value; i++)
				{
					GameItem gi = GameItemManager.CreateGameItem(kv.Key);
					
					DropGameItem(e.receiver, gi, 1, p.position, playSound, (dropIndex++));
				}
			}
		}
		
		/// <summary>
		/// The item and the amount are read before TakeFromBackpack empties the slot. The whole
		/// stack then drops at the current hero's position.
		/// </summary>
		void OnS2S_DropFromBackpack(IEvent e)
		{
			if (!onLocation)
				return;
			
			IBackpackSlot slot = currentHero.backpack.GetSlot(e.asString);
			if (slot == null || slot.empty)
				return;
			
			ILocationObject hloc = location.GetObject(currentHeroID);
			if (hloc == null)
				return;
			
			GameItem gi = slot.item;
			int amount = slot.amount;
			
			if (currentHero.TakeFromBackpack(slot.item.instanceID, slot.amount))
				DropGameItem(e.receiver, gi, amount, hloc.transform.position, playSound: true);
		}
		
		/// <summary>
		/// The for loop runs at most once and serves as a block to break out of: every break ends
		/// in PickItemFailed, and success returns early. Non-quest items go to the picker through
		/// M2P_ItemPicked. Quest items join the shared list and are broadcast with a null receiver.
		/// A quest item already held makes the pick fail and leaves the drop in place.
		/// </summary>
		void OnA2M_PickItem(IEvent e)
		{
			if (!onLocation || !master)
				return;
			
			string receiver = e.receiver;
			string dropID = e.asString;
			
			for (;;)
			{
				var gi = location.GetGameItem<Hero>(receiver);
				if (!gi)
					break;
				
				var d = location.GetBehavior<rpg.location.Drop>(dropID);
				if (!d || !d.dropItem || d.dropAmount < 1)
					break;
				
				if (!IsQuestItem(d.dropItem))
				{
					QHEvents.SendM2P_ItemPicked(receiver, QHEvents.ItemPickedParams.Create(d.dropItem, d.dropAmount));
				}
				else
				{
					if (!AddQuestItem(d.dropItem.itemID))
						break;
					
					QHEvents.SendM2A_GiveQuestItem(null, d.dropItem.itemID);
				}
				
				QHEvents.SendM2A_ItemPicked(receiver, dropID);
				RemoveFromLocation(dropID);
				return;
			}
			
			QHEvents.SendM2P_PickItemFailed(receiver, dropID);
		}
		
		/// <summary>
		/// Only the peer whose current hero picked the item adds it to the backpack.
		/// </summary>
		void OnM2P_ItemPicked(IEvent e)
		{
			if (!onLocation)
				return;
			
			if (currentHeroID != e.receiver)
				return;
			
			QHEvents.ItemPickedParams p = e.As<QHEvents.ItemPickedParams>();
			if (p == null)
				return;
			
			if (p.gameItem)
				PutToBackpack(p.gameItem, p.amount);
			else
				PutToBackpack(GameItemManager.CreateGameItem(p.itemID), p.amount);
		}
		
		/// <summary>
		/// When the backpack refuses the item, it drops at the current hero's feet and the method
		/// returns false. A quick-panel item that is not already on the panel goes into the first
		/// empty slot that accepts it: with slots "", "x", "", slot 0 is tried first and slot 2
		/// only if slot 0 refuses.
		/// </summary>
		private bool PutToBackpack(GameItem gi, int amount, int slotIndex = -1)
		{
			if (!currentHero.PutToBackpack(gi, amount, slotIndex))
			{
				ILocationObject hloc = location.GetObject(currentHeroID);
				if (hloc != null)
					DropGameItem(currentHeroID, gi, amount, hloc.transform.position, playSound: true);
				
				return false;
			}
			
			string[] slots = currentHero.quickPanel.slots;
			
			if (GameUtils.IsQuickPanelItem(gi) &&
			    !slots.Any((s) => s == gi.instanceID))
			{
				for (int i = 0; i < slots.Length; i++)
					if (String.IsNullOrEmpty(slots[i]) && currentHero.SetQuickPanelItem(i, gi.instanceID))
						break;
			}
			
			return true;
		}
		
		/// <summary>
		/// Only the current hero's own peer applies backpack additions, so each peer changes only
		/// its own hero.
		/// </summary>
		void OnM2P_PutToBackpack(IEvent e)
		{
			if (e.receiver != currentHeroID)
				return;
			
			QHEvents.PutToBackpackParams p = e.As<QHEvents.PutToBackpackParams>();
			if (p == null)
				return;
			
			PutToBackpack(p.gameItem ? p.gameItem : GameItemManager.CreateGameItem(p.itemID), p.amount);
		}
		
		void OnM2P_TakeFromBackpack(IEvent e)
		{
			if (e.receiver != currentHeroID)
				return;
			
			QHEvents.TakeFromBackpackParams p = e.As<QHEvents.TakeFromBackpackParams>();
			if (p == null)
				return;
			
			currentHero.TakeFromBackpack(p.entityID, p.amount);
		}
		
		/// <summary>
		/// The master already set the health in AddHeroOnLocation; other peers apply the broadcast
		/// value.
		/// </summary>
		void OnM2O_Resurrected(IEvent e)
		{
			if (master)
				return;
			
			Hero hero = GetHero(e.receiver);
			if (hero)
				hero.SetHealth(e.asFloat);
		}
		
		/// <summary>
		/// The event string is a backpack instance ID. Only weapons and hats can be equipped, and
		/// other item types are ignored. The broadcast carries the item's itemID, not its instance
		/// ID.
		/// </summary>
		void OnS2S_EquipItem(IEvent e)
		{
			string receiver = e.receiver;
			string itemID = e.asString;
			
			Hero h = GetHero(receiver);
			if (!h)
				return;
			
			int slotIndex = h.backpack.GetSlotIndex(itemID);
			if (slotIndex == -1)
				return;
			
			IBackpackSlot slot = h.backpack.GetSlot(slotIndex);
			
			switch (slot.item.type)
			{
				case GameItem.Type.Weapon:
					if (h.EquipWeapon(slotIndex))
						QHEvents.SendA2O_ItemEquipped(e.receiver, h.weapon.itemID);
					break;
				case GameItem.Type.Hat:
					if (h.EquipHat(slotIndex))
						QHEvents.SendA2O_ItemEquipped(e.receiver, h.hat.itemID);
					break;
			}
		}
		
		/// <summary>
		/// The local hero has already equipped the item itself; only the copies of other heroes are
		/// updated.
		/// </summary>
		void OnA2O_ItemEquipped(IEvent e)
		{
			if (e.receiver == App.game.currentHeroID)
				return;
			
			Hero hero = GetHero(e.receiver);
			if (hero)
				hero.EquipCoop(e.asString);
		}
		
		/// <summary>
		/// Acts only if the instance given is the one equipped. If a weapon or hat is still
		/// equipped after unequipping, that item is broadcast.
		/// </summary>
		void OnS2S_UnequipItem(IEvent e)
		{
			string receiver = e.receiver;
			string itemID = e.asString;
			
			Hero h = GetHero(receiver);
			if (!h)
				return;
			
			int slotIndex = h.backpack.GetSlotIndex(itemID);
			if (slotIndex == -1)
				return;
			
			IBackpackSlot slot = h.backpack.GetSlot(slotIndex);
			
			switch (slot.item.type)
			{
				case GameItem.Type.Weapon:
					if (!h.weapon || h.weapon.instanceID != itemID)
						return;
					h.UnequipWeapon();
					if (h.weapon)
						QHEvents.SendA2O_ItemEquipped(e.receiver, h.weapon.itemID);
					break;
				case GameItem.Type.Hat:
					if (!h.hat || h.hat.instanceID != itemID)
						return;
					h.UnequipHat();
					if (h.hat)
						QHEvents.SendA2O_ItemEquipped(e.receiver, h.hat.itemID);
					break;
			}
		}
		
		/// <summary>
		/// Uses a backpack slot or a quick-panel slot depending on p.backpack. A use that kills the
		/// hero reports Poison.
		/// </summary>
		void OnS2S_UseItem(IEvent e)
		{
			QHEvents.UseItemParams p = e.As<QHEvents.UseItemParams>();
			if (p == null)
				return;
			
			string receiver = e.receiver;
			
			Hero h = GetHero(receiver);
			if (!h || !h.alive)
				return;
			
			if (p.backpack)
				h.UseBackpackItem(p.slot);
			else
				h.UseQuickPanelItem(p.slot);
			
			if (!h.alive)
				QHEvents.SendA2A_Die(h.instanceID, DamageType.Poison);
		}
		
		/// <summary>
		/// Requires room for one unit before calling the store. Instance items get a new instance
		/// ID from the store; stackable items use their itemID as the slot key. While on a
		/// location, the bought unit is added to initialLoot, so it is not counted as loot gathered
		/// there: 2 becomes 3.
		/// </summary>
		void OnS2S_BuyItem(IEvent e)
		{
			string receiver = e.receiver;
			string itemID = e.asString;
			
			Hero h = GetHero(receiver);
			if (!h || String.IsNullOrEmpty(itemID))
				return;
			
			if (!h.backpack.CanPutByItemID(itemID, 1))
				return;
			
			pellavel.store.Store s = GetStore(receiver);
			if (s == null)
				return;
			
			string itemInstanceID;
			
			if (GameItemManager.IsInstanceItem(itemID))
			{
				if (!s.BuyItem(itemID, out itemInstanceID))
					return;
			}
			else
			{
				if (!s.BuyItem(itemID))
					return;
				
				itemInstanceID = itemID;
			}
			
			GameItem gi = h.backpack.GetSlot(itemInstanceID).item;
			
			QHEvents.SendS2S_ItemBought(receiver, QHEvents.ItemBoughtParams.Create(gi));
			
			if (onLocation)
			{
				int initAmount;
				LocationState ls = GetLocationState(receiver);
				ls.initialLoot.TryGetValue(itemInstanceID, out initAmount);
				ls.initialLoot[itemInstanceID] = initAmount + 1;
			}
		}
		
		/// <summary>
		/// The price comes from the shop named in the event. Instances are sold by instance ID and
		/// stackable items by itemID, and ItemSold is sent only on success.
		/// </summary>
		void OnS2S_SellItem(IEvent e)
		{
			QHEvents.SendSellItemParams p = e.As<QHEvents.SendSellItemParams>();
			if (p == null)
				return;
			
			Hero h = GetHero(e.receiver);
			
			if (!h || String.IsNullOrEmpty(p.entityID))
				return;
			
			IBackpackSlot slot = h.backpack.GetSlot(p.entityID);
			
			if (slot == null)
				return;
			
			pellavel.store.IStorePrice price = Shop.CreateSellPrice(slot.item, p.shopName);
			
			if (price == null)
				return;
			
			pellavel.store.Store s = GetStore(e.receiver);
			if (s == null)
				return;
			
			GameItemInstance gii = slot.item as GameItemInstance;
			
			bool sold;
			
			if (gii)
				sold = s.SellItemInstance(p.entityID, price);
			else
				sold = s.SellItem(slot.item.itemID, price);
			
			if (!sold)
				return;
			
			QHEvents.SendS2S_ItemSold(e.receiver, p.entityID);
		}

		/// <summary>
		/// Only UpgradableGameItem instances can be upgraded, and the upgrade goes through the
		/// store with the item's own parameter name.
		/// </summary>
		void OnS2S_UpgradeItem(IEvent e)
		{
			string receiver = e.receiver;
			string itemInstanceID = e.asString;
			
			Hero h = GetHero(receiver);
			if (!h || String.IsNullOrEmpty(itemInstanceID))
				return;
			
			IBackpackSlot slot = h.backpack.GetSlot(itemInstanceID);
			if (slot == null)
				return;
			
			UpgradableGameItem gi = slot.item as UpgradableGameItem;
			if (!gi)
				return;

			pellavel.store.Store s = GetStore(receiver);
			if (s == null)
				return;
			
			if (!s.UpgradeInstance(itemInstanceID, gi.upgradeParameterName))
				return;
			
			QHEvents.SendS2S_ItemUpgraded(receiver, itemInstanceID);
		}
		
		void OnS2S_BackpackSwapSlots(IEvent e)
		{
			QHEvents.SwapBackpackSlotsParams p = e.As<QHEvents.SwapBackpackSlotsParams>();
			if (p == null)
				return;

			Hero h = GetHero(e.receiver);
			if (h)
				h.SwapBackpackSlots(p.slot1, p.slot2);
		}
		
		void OnS2S_SetQuickPanelSlot(IEvent e)
		{
			QHEvents.SetQuickPanelItemParams p = e.As<QHEvents.SetQuickPanelItemParams>();
			if (p == null)
				return;

			Hero h = GetHero(e.receiver);
			if (h)
				h.SetQuickPanelItem(p.slot, p.enityID);
		}
		
		void OnS2S_SetQuickPanelSkill(IEvent e)
		{
			QHEvents.SetQuickPanelSkillParams p = e.As<QHEvents.SetQuickPanelSkillParams>();
			if (p == null)
				return;
			
			Hero h = GetHero(e.receiver);
			if (h)
				h.SetQuickSkill(p.skillType, p.slot);
		}
		
		/// <summary>
		/// Runs only on the master. The spawn manager picks an item ID from the spawn type, the
		/// current hero's level and the dungeon flag. The item is placed at the event's position
		/// and rotation, and its new loid is reported.
		/// </summary>
		void OnM2M_Spawn(IEvent e)
		{
			if (!onLocation || !master)
				return;

			QHEvents.SpawnParams p = e.As<QHEvents.SpawnParams>();
			if (p == null)
				return;

			string id = m_spawnManager.CalculateSpawn(p.spawnType, currentHero.level, currentLocationDungeon);
			if (String.IsNullOrEmpty(id))
				return;

			GameItem gi = GameItemManager.CreateGameItem(id);
			if (!gi)
				return;

			ILocationObject go = AddToLocation(gi, new Transformation(p.position, p.rotation));
			if (go != null)
				QHEvents.SendM2M_Spawned(e.receiver, go.loid);
		}
		
		/// <summary>
		/// Runs only on the master and refuses if the actor already holds something. It always
		/// creates an inter_bomb object at the hero's transform. One unit of the event's item is
		/// then taken from the backpack through an event, and the bomb records the hero as its
		/// dropper. The hand link is stored in both directions before TakenToHand and the host
		/// callback.
		/// </summary>
		void OnA2M_TakeToHandFromBackpack(IEvent e)
		{
			if (!onLocation || !master)
				return;
			
			Hero h = GetHero(e.receiver);
			if (!h)
				return;
			
			string heldID;
			if (m_inHands.TryGetValue(e.receiver, out heldID))
			{
				if (!String.IsNullOrEmpty(heldID))
					return;
			}
			
			rpg.gameitem.Interactable i = GameItemManager.CreateGameItem<rpg.gameitem.Interactable>("inter_bomb");
			if (!i)
				return;
			
			ILocationObject o = AddToLocation(i, GetHeroTransform(e.receiver));
			if (o == null)
				return;
			
			QHEvents.SendM2P_TakeFromBackpack(e.receiver, new QHEvents.TakeFromBackpackParams()
			                                  {
			                                  	entityID = e.asString,
			                                  	amount = 1,
			                                  });
			
			var b = o.behavior.asBomb;
			b.dropperID = e.receiver;
			
			m_inHands[e.receiver] = o.loid;
			m_inHands[o.loid] = e.receiver;
			QHEvents.SendM2A_TakenToHand(e.receiver, o.loid);
			m_initData.onTakenToHand(e.receiver, o.loid);
		}
		
		/// <summary>
		/// The object must be transportable or movable. Neither the actor nor the item may already
		/// have a non-empty link.
		/// </summary>
		void OnA2M_TakeToHand(IEvent e)
		{
			if (!onLocation || !master)
				return;
			
			string itemLoid = e.asString;
			
			ILocationObject o = location.GetObject(itemLoid);
			if (o == null || (!o.behavior.asTransportable && !o.behavior.asMovable))
				return;
			
			string heldID;
			if (m_inHands.TryGetValue(e.receiver, out heldID))
			{
				if (!String.IsNullOrEmpty(heldID))
					return;
			}
			
			if (m_inHands.TryGetValue(itemLoid, out heldID))
			{
				if (!String.IsNullOrEmpty(heldID))
					return;
			}
			
			m_inHands[e.receiver] = itemLoid;
			m_inHands[itemLoid] = e.receiver;
			QHEvents.SendM2A_TakenToHand(e.receiver, itemLoid);
			
			m_initData.onTakenToHand(e.receiver, itemLoid);
		}
		
		/// <summary>
		/// Both directions of the link must match before it is released. The entries are set to
		/// null instead of being removed, and the take checks treat null as free.
		/// </summary>
		void OnA2M_DropFromHand(string actorID, string itemLoid)
		{
			if (!onLocation || !master)
				return;
			
			ILocationObject o = location.GetObject(itemLoid);
			if (o == null || (!o.behavior.asTransportable && !o.behavior.asMovable))
				return;
			
			string heldID;
			
			if (!m_inHands.TryGetValue(actorID, out heldID) || heldID != itemLoid)
				return;
			
			if (!m_inHands.TryGetValue(itemLoid, out heldID) || heldID != actorID)
				return;
			
			m_inHands[actorID] = null;
			m_inHands[itemLoid] = null;
			QHEvents.SendM2A_DroppedFromHand(actorID, itemLoid);
		}
		
		/// <summary>
		/// Mirrors a drop received from another peer. The receiver is passed as the loid, so the
		/// object ID matches the sender's, and DropGameItem then does not resend it.
		/// </summary>
		void OnA2O_ItemDropped(IEvent e)
		{
			if (!onLocation)
				return;
			
			QHEvents.ItemDroppedParams p = e.As<QHEvents.ItemDroppedParams>();
			if (p == null)
				return;
			
			GameItem gi;
			if (p.gameItem)
				gi = p.gameItem;
			else
				gi = GameItemManager.CreateGameItem(p.itemID);
			
			// Bit 2 marks a chest drop and bit 1 the drop sound.
			bool chest = (p.flags & (byte)QHEvents.ItemDroppedParams.Flags.Chest) != 0;
			bool playSound = (p.flags & (byte)QHEvents.ItemDroppedParams.Flags.PlaySound) != 0;
			DropGameItem(gi, p.amount, p.position, chest, playSound, (int)p.dropSequenceIndex, e.receiver, p.downPos);
		}
		
		/// <summary>
		/// Runs on non-master peers only. Heroes are not recreated: the existing Hero is looked up
		/// with the loid, which is the hero's instanceID.
		/// </summary>
		void OnM2A_GameItemAdded(IEvent e)
		{
			if (master || !onLocation)
				return;
			
			QHEvents.GameItemAddedParams p = e.As<QHEvents.GameItemAddedParams>();
			if (p == null)
				return;
			
			GameItem gi;
			
			if (p.gameItem)
				gi = p.gameItem;
			else
			if (p.hero)
				gi = GetHero(p.loid);
			else
				gi = GameItemManager.CreateGameItem(p.itemID);
			
			currentLocation.AddRuntimeObject(gi, new Transformation(p.position), null, p.loid);
		}
		
		void OnM2A_GameItemDeleted(IEvent e)
		{
			if (!master && onLocation)
				currentLocation.DeleteObject(e.receiver);
		}
		
		/// <summary>
		/// Amounts of zero or less are ignored.
		/// </summary>
		void OnM2A_AddExperience(IEvent e)
		{
			int exp = e.asInt;
			if (exp <= 0)
				return;
			
			Hero h = GetHero(e.receiver);
			if (h)
				h.AddExperience(exp);
		}
		
		/// <summary>
		/// The event string names an experience level, which ExperienceData turns into an amount.
		/// Every hero receives the same amount through its own event.
		/// </summary>
		void OnM2M_QuestAddExperience(IEvent e)
		{
			string expLevel = e.asString;
			
			int expToAdd = experience.GetExperience(expLevel);
			if (expToAdd <= 0)
				return;
			
			foreach (Hero h in m_heroes)
				QHEvents.SendM2A_AddExperience(h.instanceID, expToAdd);
		}
		
		void OnM2A_GiveQuestItem(IEvent e)
		{
			string itemID = e.asString;
			
			AddQuestItem(itemID);
		}
		
		void OnM2A_TakeQuestItem(IEvent e)
		{
			string itemID = e.asString;
			
			RemoveQuestItem(itemID);
		}
		
		/// <summary>
		/// Only the master writes global quest variables.
		/// </summary>
		void OnM2M_SetQuestVariable(IEvent e)
		{
			if (!master)
				return;
			
			QHEvents.SetQuestVariableParams p = e.As<QHEvents.SetQuestVariableParams>();
			if (p != null)
				gameVariables.SetGlobalQuestVariable(p.variable, p.value);
		}
		
		/// <summary>
		/// Runs only on the master, and only one dialog at a time. currentDialogHeroID being set is
		/// what makes onDialog true.
		/// </summary>
		void OnM2M_StartDialog(IEvent e)
		{
			if (!master || onDialog)
				return;
			
			QHEvents.StartDialogParams p = e.As<QHEvents.StartDialogParams>();
			if (p == null || String.IsNullOrEmpty(p.heroID))
				return;
			
			currentDialogHeroID = p.heroID;
			QHEvents.SendM2A_DialogStart(p);
		}
		
		/// <summary>
		/// Runs only on the master, during a dialog, and only when the event string matches the
		/// dialog hero.
		/// </summary>
		void OnA2M_NextDialog(IEvent e)
		{
			if (!master || !onDialog || currentDialogHeroID != e.asString)
				return;
			
			QHEvents.SendM2A_DialogNext(e.receiver);
		}
		
		/// <summary>
		/// Cleared on every peer, without a master check.
		/// </summary>
		void OnM2A_DialogEnd(IEvent e)
		{
			currentDialogHeroID = null;
		}
		
		/// <summary>
		/// Items given in a dialog go to the dialog hero through the backpack event, which only
		/// that hero's peer applies.
		/// </summary>
		void OnM2M_DialogGiveItem(IEvent e)
		{
			if (!master || !onDialog)
				return;
			
			QHEvents.DialogGiveItemParams p = e.As<QHEvents.DialogGiveItemParams>();
			if (p != null)
				QHEvents.SendM2P_PutToBackpack(currentDialogHeroID, QHEvents.PutToBackpackParams.Create(GameItemManager.CreateGameItem(p.itemID), p.amount));
		}
		
		void OnM2M_DialogTakeItem(IEvent e)
		{
			if (!master || !onDialog)
				return;
			
			QHEvents.DialogTakeItemParams p = e.As<QHEvents.DialogTakeItemParams>();
			if (p != null)
				QHEvents.SendM2P_TakeFromBackpack(currentDialogHeroID, new QHEvents.TakeFromBackpackParams()
				                                  {
				                                  	entityID = p.itemID,
				                                  	amount = p.amount
				                                  });
		}
		
		#endregion
		
		/// <summary>
		/// The chest flag is true whenever the itemID contains "chest".
		/// </summary>
		private void DropGameItem(string dropperID, GameItem gi, int amount, Position position, bool playSound = false, int dropIndex = 0, string loid = null, Position downPos = default(Position))
		{
			DropGameItem(gi, amount, position, gi.itemID.Contains("chest"), playSound, dropIndex, loid, downPos);
		}
		
		/// <summary>
		/// Creates a locobj_drop container at the position, announces it with S2S_GameItemAdded,
		/// then loads the item and amount into it. sendOther is true only when no loid is given,
		/// that is for drops made locally; mirrored drops are not sent on again. The drop index is
		/// cast to byte, so 256 wraps to 0.
		/// </summary>
		private void DropGameItem(GameItem gi, int amount, Position position, bool chest, bool playSound = false, int dropIndex = 0, string loid = null, Position downPos = default(Position))
		{
			LocObject locObject = GameItemManager.CreateGameItem<LocObject>("locobj_drop");
			if (!locObject)
				return;
			
			ILocationObject lo = currentLocation.AddRuntimeObject(locObject, new Transformation(position), null, loid);
			if (lo == null)
				return;
			
			SendS2S_GameItemAdded(lo);
			
			var drop = lo.behavior.asDrop;
			drop.SetDrop(gi, amount);
			
			QHEvents.DropItemParams p = new QHEvents.DropItemParams()
				{
					position = lo.transform.position,
					chest = chest,
					playSound = playSound,
					dropSequenceIndex = (byte)dropIndex,
					downPos = downPos
				};
			p.sendOther = String.IsNullOrEmpty(loid);
			
			QHEvents.SendS2S_ItemDropped(lo.loid, p);
		}
		
		/// <summary>
		/// The grave gets a random turn around the vertical axis from NextSym(0.5f). It is
		/// announced with M2A_GameItemAdded, unlike drops.
		/// </summary>
		private void CreateHeroGrave(ITransformation t)
		{
			GameItem gi = GameItemManager.CreateGameItem("hp_grave1");
			if (!gi)
				return;
			
			var lo = currentLocation.AddRuntimeObject(gi, new Transformation(t.position, Rotation.FromEuler(0, pellavel.math.Random.Default.NextSym(0.5f), 0)));
			SendGameItemAdded(lo);
		}
		
		/// <summary>
		/// Level kinds are decided by ID prefixes: "level_random_3" is random, and
		/// "level_x_dungeon" counts as a dungeon because it contains "_dungeon". The road encounter
		/// and road treasure IDs also pass IsRoadLevel.
		/// </summary>
		public static bool IsRandomLevel(string levelID)
		{
			return !string.IsNullOrEmpty(levelID) && levelID.StartsWith("level_random_");
		}
		
		public static bool IsDungeonLevel(string levelID)
		{
			return !string.IsNullOrEmpty(levelID) && levelID.StartsWith("level_") && levelID.Contains("_dungeon");
		}
		
		public static bool IsRoadLevel(string sceneName)
		{
			return !string.IsNullOrEmpty(sceneName) && sceneName.StartsWith("level_road_");
		}
		
		public static bool IsRoadEncounter(string sceneName)
		{
			return !string.IsNullOrEmpty(sceneName) && sceneName.StartsWith("level_road_encounter");
		}
		
		public static bool IsRoadTreasure(string sceneName)
		{
			return !string.IsNullOrEmpty(sceneName) && sceneName.StartsWith("level_road_treasure");
		}
		
		/// <summary>
		/// A random level has to be generated again only when no saved state exists for it.
		/// </summary>
		public bool regenerateCurrentLocation
		{
			get
			{
				if (!IsRandomLevel(currentLocationID))
					return false;
				return !hasCurrentLocationSave;
			}
		}
		
		/// <summary>
		/// The location state and the quest state are saved under the current location ID. Nothing
		/// is saved while no location is loaded.
		/// </summary>
		public void SaveCurrentLocationState()
		{
			if (!onLocation)
				return;
			
			if (currentLocation != null)
				m_initData.locationStateProvider.Save(currentLocationID, GetCurrentLocationState());
			
			if (questSystem != null)
				m_initData.questStateProvider.Save(currentLocationID, questSystem.GetState());
		}
		
		/// <summary>
		/// Loads the location definition again through the provider and passes it to the live
		/// location's GetState.
		/// </summary>
		public rpg.location.LocationState GetCurrentLocationState()
		{
			return onLocation ? currentLocation.GetState(m_initData.locationProvider.Load<Location>(currentLocationID)) : null;
		}
		
		/// <summary>
		/// Only updates bookkeeping; LoadCurrentLocation must follow to actually load the location.
		/// differentEnter is computed before ExitLocation clears currentEnterID: leaving through
		/// gate_a and entering at gate_b clears the saved positions. Re-entering the same location
		/// keeps currentLocationState, so initialLoot and entered survive. When the target differs
		/// from the previous location, the stored states of a previous random or road level are
		/// deleted.
		/// </summary>
		public void EnterLocation(string newLocation, string newEnter)
		{
			if (string.IsNullOrEmpty(newLocation))
				return;
			
			if (String.IsNullOrEmpty(newEnter) && newLocation == tutorialLocationID && !HasLocationSave(newLocation))
				newEnter = tutorialLocationEnterID;
			
			bool differentEnter = currentEnterID != newEnter;
			
			ExitLocation(newLocation);
			
			currentLocationID = newLocation;
			currentEnterID = newEnter;
			
			currentLocationDungeon = IsDungeonLevel(newLocation);
			currentLocationRandom = IsRandomLevel(newLocation);
			
			currentLocationMap = newLocation == mapLocationID;
			
			// A fresh state marks the location as entered and takes every hero's initialLoot
			// snapshot once.
			if (currentLocationState == null)
			{
				currentLocationState = new LocationState();
				currentLocationState.entered = true;
				foreach (Hero h in m_heroes)
				{
					GetLocationState(h.instanceID).initialLoot = GetHeroLoot(h.instanceID);
				}
			}
			
			foreach (Hero h in m_heroes)
			{
				UpdateSave(h.instanceID, false);
				
				if (differentEnter)
					GetLocationState(h.instanceID).save.hasHeroPos = false;
			}
			
			if (newLocation != previousLocationID)
			{
				if (IsRandomLevel(previousLocationID) || IsRoadLevel(previousLocationID))
				{
					m_initData.locationStateProvider.Delete(previousLocationID);
					m_initData.questStateProvider.Delete(previousLocationID);
				}
			}
		}
		
		/// <summary>
		/// Returns at once when no location is recorded. State is discarded only when moving to a
		/// different location. previousLocationID receives the location being left, which
		/// EnterLocation then compares against.
		/// </summary>
		private void ExitLocation(string newLocation)
		{
			if (String.IsNullOrEmpty(currentLocationID))
				return;
			
			UnloadCurrentLocation();
			
			if (newLocation != currentLocationID)
			{
				currentLocationState = null;
				m_heroesData.ForEach((kv) => { kv.Value.locState = null; });
			}
			
			previousLocationID = currentLocationID;
			
			currentLocationID = null;
			currentEnterID = null;
			currentLocationDungeon = false;
			currentLocationRandom = false;
			currentLocationMap = false;
		}
		
		/// <summary>
		/// Needs currentLocationID and currentLocationState from EnterLocation. An empty
		/// QuestSystem is used when the provider returns none. Heroes are placed at their resurrect
		/// points after the quests are ready.
		/// </summary>
		public void LoadCurrentLocation()
		{
			UnloadCurrentLocation();
			
			currentLocation = m_initData.locationProvider.Load<Location>(currentLocationID);
			
			var ls = m_initData.locationStateProvider.Load<rpg.location.LocationState>(currentLocationID);
			
			currentLocation.Init(currentLocationID, ls);
			
			questSystem = m_initData.questProvider.Load<QuestSystem>(currentLocationID);
			if (questSystem == null)
				questSystem = new QuestSystem();
			
			QuestSystemState questState = m_initData.questStateProvider.Load<QuestSystemState>(currentLocationID);
			questSystem.Init(questState, new QuestSystem.Callbacks()
			                 {
			                 	gameMode = gameMode,
			                 	loadQuestCallback = (string questID) => { return m_initData.questProvider.Load<QuestSystem>(currentLocationID + "." + questID); },
			                 	getItemAmount = (string itemID) =>
			                 	{
			                 		// Quest items count as 1 or 0 from the shared list. Other
			                 		// items are counted by the host for the dialog hero during a
			                 		// dialog, and for the current hero otherwise.
			                 		if (IsQuestItem(itemID))
			                 			return HasQuestItem(itemID) ? 1 : 0;
			                 		
			                 		if (onDialog)
			                 			return m_initData.getItemAmount(currentDialogHeroID, itemID);
			                 		
			                 		return m_initData.getItemAmount(currentHeroID, itemID);
			                 	},
			                 	getSMState = (string loid) =>
			                 	{
			                 		Interactable_StateMachine sm = currentLocation.GetBehavior<Interactable_StateMachine>(loid);
			                 		if (!sm)
			                 			return null;
			                 		return sm != null ? sm.state : null;
			                 	},
			                 	inTrigger = (string triggerID, string objectID) =>
			                 	{
			                 		Interactable_Trigger t = currentLocation.GetBehavior<Interactable_Trigger>(triggerID);
			                 		if (!t)
			                 			return false;
			                 		
			                 		// The ID "hero" matches when any registered hero is inside the
			                 		// trigger.
			                 		if (objectID != "hero")
			                 			return t.InTrigger(objectID);
			                 		
			                 		foreach (Hero h in m_heroes)
			                 		{
			                 			if (t.InTrigger(h.instanceID))
			                 				return true;
			                 		}
			                 		
			                 		return false;
			                 	},
			                 	isAlive = (string objectID) =>
			                 	{
			                 		ILocationObject lo = currentLocation.GetObject(objectID);
			                 		if (lo == null)
			                 			return false;
			                 		// Only HP and Enemy behaviors can be alive; every other object
			                 		// counts as not alive.
			                 		switch (lo.behaviorType)
			                 		{
			                 			case BehaviorType.HP:
			                 				return (((rpg.location.HP)lo.behavior).alive);
			                 			case BehaviorType.Enemy:
			                 				return (((rpg.location.Enemy)lo.behavior).alive);
			                 			default:
			                 				return false;
			                 		}
			                 	},
			                 	isInteracted = (string objectID) =>
			                 	{
			                 		rpg.location.Interactable i = currentLocation.GetBehavior<rpg.location.Interactable>(objectID);
			                 		return (bool)i && i.interacted;
			                 	},
			                 	getVariable = (string varName) =>
			                 	{
			                 		return gameVariables.GetGlobalQuestVariable(varName);
			                 	}
			                 });
			
			m_heroes.ForEach((Hero h) => {
			                 	AddHeroOnLocation(h, GetResurrectPoint(h.instanceID));
			                 });
			
			if (currentLocationState.entered)
			{
				currentLocationState.entered = false;
				QHEvents.SendM2A_OnLocationEnter();
			}
		}
		
		/// <summary>
		/// The in-hands links are cleared along with the location, so no held item carries over to
		/// the next location.
		/// </summary>
		private void UnloadCurrentLocation()
		{
			currentLocation = null;
			questSystem = null;
			
			m_inHands.Clear();
		}
		
		/// <summary>
		/// Returns only gains since initialLoot, keyed by GameItem. A slot with 7 against an
		/// initial 4 yields 3, and an item not in the snapshot yields its full amount.
		/// </summary>
		public Dictionary<GameItem, int> GetCurrentLocationLoot(string heroID)
		{
			Dictionary<GameItem, int> loot = new Dictionary<GameItem, int>();
			
			Dictionary<string, int> initLoot = GetLocationState(heroID).initialLoot;
			
			foreach (var s in GetHero(heroID).backpack.slots)
			{
				if (s.empty)
					continue;
				
				int prevAmount;
				initLoot.TryGetValue(s.item.instanceID, out prevAmount);
				
				int amount = s.amount - prevAmount;
				if (amount > 0)
					loot[s.item] = amount;
			}
			
			return loot;
		}
		
		/// <summary>
		/// Copies the hero's saved position into currentLocationState, whose position
		/// GetResurrectPoint reads for every hero.
		/// </summary>
		public void OverrideResurrectPoint(string heroID)
		{
			LocationState state = GetLocationState(heroID);
			if (state.save.hasHeroPos)
			{
				currentLocationState.save.hasHeroPos = true;
				currentLocationState.save.heroTrans = state.save.heroTrans;
			}
		}
		
		/// <summary>
		/// The order is saved position first, then the enter object, then the location's start
		/// position, and finally an identity transformation.
		/// </summary>
		private ITransformation GetResurrectPoint(string heroID)
		{
			if (!onLocation)
				return new Transformation();
			
			ILocationObject l = location.GetObject(currentEnterID);
			
			ITransformation t;
			
			if (currentLocationState.save.hasHeroPos)
				t = currentLocationState.save.heroTrans;
			else
			if (l != null)
				t = l.transform;
			else
				t = currentLocation.startPosition;
			
			return t != null ? t : new Transformation();
		}
		
		/// <summary>
		/// The hero must already be registered, because the m_heroesData indexer throws for an
		/// unknown ID. Dead heroes return at full health, and every hero gets at least 15 percent:
		/// with max 200, health 20 is raised to 30. Skill cooldowns and the fall flag are reset.
		/// </summary>
		private string AddHeroOnLocation(Hero hero, ITransformation transform)
		{
			if (!onLocation)
				return null;
			
			ILocationObject lo = AddToLocation(hero, transform);
			
			if (lo == null)
				return null;
			
			QHEvents.SendM2A_Transform(hero.instanceID, transform.asTransformation);

			if (!hero.alive)
				hero.SetHealth(hero.maxHealth);
			
			float minHealth = hero.maxHealth * 0.15f;
			if (hero.health < minHealth)
				hero.SetHealth(minHealth);

			hero.ClearSkillCoodowns();
			
			m_heroesData[hero.instanceID].onFallDeath = false;
			
			return lo.loid;
		}
		
		/// <summary>
		/// Equipped weapon and hat objects are removed by instance ID before the hero itself.
		/// </summary>
		private void RemoveHeroFromLocation(Hero hero)
		{
			if (!onLocation)
				return;
			
			if (hero.weapon)
				RemoveFromLocation(hero.weapon.instanceID);
			if (hero.hat)
				RemoveFromLocation(hero.hat.instanceID);
			RemoveFromLocation(hero.instanceID);
		}
		
		/// <summary>
		/// Adds the object and broadcasts it with M2A_GameItemAdded; a null result is returned
		/// without a broadcast.
		/// </summary>
		public ILocationObject AddToLocation(GameItem gi, ITransformation transform)
		{
			if (!onLocation)
				return null;
			
			var lo = currentLocation.AddRuntimeObject(gi, transform);
			
			SendGameItemAdded(lo);
			
			return lo;
		}
		
		/// <summary>
		/// Same payload as SendGameItemAdded, but sent as the S2S event type, which drops use.
		/// </summary>
		private void SendS2S_GameItemAdded(ILocationObject lo)
		{
			if (lo != null)
				QHEvents.SendS2S_GameItemAdded(QHEvents.GameItemAddedParams.Create(lo.gameItem, lo.loid, lo.transform.position));
		}
		
		private void SendGameItemAdded(ILocationObject lo)
		{
			if (lo != null)
				QHEvents.SendM2A_GameItemAdded(QHEvents.GameItemAddedParams.Create(lo.gameItem, lo.loid, lo.transform.position));
		}
		
		/// <summary>
		/// Expects a loaded location. The object is deleted locally first and then the deletion is
		/// broadcast.
		/// </summary>
		private void RemoveFromLocation(string loid)
		{
			currentLocation.DeleteObject(loid);
			
			QHEvents.SendM2A_GameItemDeleted(loid);
		}
		
		/// <summary>
		/// Expects a loaded location with this object on it; otherwise the call dereferences null.
		/// </summary>
		private ITransformation GetHeroTransform(string loid)
		{
			return location.GetObject(loid).transform;
		}
		
		/// <summary>
		/// Takes a snapshot of each non-empty slot as instance ID to amount. The hero must be
		/// registered.
		/// </summary>
		private Dictionary<string, int> GetHeroLoot(string heroID)
		{
			Hero hero = GetHero(heroID);
			
			Dictionary<string, int> loot = new Dictionary<string, int>();
			
			hero.backpack.slots.ForEach((s) => {
			                            	if (!s.empty)
			                            		loot[s.item.instanceID] = s.amount;
			                            });
			
			return loot;
		}
		
		private bool HasLocationSave(string locationID)
		{
			return m_initData.locationStateProvider.Exist(locationID);
		}
		
		public int heroCount { get { return m_heroes.Count; } }
		
		public List<Hero> heroes
		{
			get
			{
				return m_heroes;
			}
		}
		
		/// <summary>
		/// Returns null for an empty or unknown ID.
		/// </summary>
		public Hero GetHero(string heroID)
		{
			if (String.IsNullOrEmpty(heroID))
				return null;
			
			HeroData d;
			return m_heroesData.TryGetValue(heroID, out d) ? d.hero : null;
		}
		
		/// <summary>
		/// A duplicate hero is logged and rejected. The enemy multipliers follow the new hero
		/// count, so the second hero selects index 1. Each hero gets its own store backed by its
		/// backpack. When no location is loaded the hero is only registered and null is returned.
		/// Otherwise the loot snapshot and save are taken and the hero is placed at the given
		/// transform, or at the current hero's transform.
		/// </summary>
		public string AddHero(Hero hero, ITransformation transform = null)
		{
			if (!hero)
				return null;
			
			if (m_heroes.Contains(hero))
			{
				LOG.ErrorF("Game.AddHero: already contains hero {0}", hero.instanceID);
				return null;
			}

			hero.InitHero(m_initData.skillsData);
			m_heroes.Add(hero);
			
			rpg.gameitem.Enemy.healthMultilier = m_initData.enemyHealthMultiplier[heroCount - 1];
			rpg.gameitem.Enemy.damageMultilier = m_initData.enemyDamageMultiplier[heroCount - 1];
			
			var hd = new HeroData();
			hd.hero = hero;
			hd.store = new pellavel.store.Store();
			m_heroesData.Add(hero.instanceID, hd);
			
			hd.store.Init(
				m_initData.storeItems,
				new StoreStorage(hero),
				(string itemID) => { return GameItemManager.CreateGameItem(itemID) as pellavel.store.IInstance; },
				m_initData.storePP);

			if (!onLocation)
				return null;
			
			GetLocationState(hero.instanceID).initialLoot = GetHeroLoot(hero.instanceID);
			UpdateSave(hero.instanceID, false);
			GetLocationState(hero.instanceID).initialLoot = GetHeroLoot(hero.instanceID);
			
			var t = transform != null ? transform : currentLocation.GetObject(currentHeroID).transform;
			
			return AddHeroOnLocation(hero, t);
		}
		
		/// <summary>
		/// Releases any held item first, then removes the hero's objects, then drops the hero from
		/// both collections.
		/// </summary>
		public void RemoveHero(Hero hero)
		{
			if (!m_heroes.Contains(hero))
			{
				LOG.ErrorF("Game.RemoveHero: doesn't contains hero {0}", hero.instanceID);
				return;
			}

			string itemLoid;
			if (m_inHands.TryGetValue(hero.instanceID, out itemLoid))
				OnA2M_DropFromHand(hero.instanceID, itemLoid);
			
			RemoveHeroFromLocation(hero);
			
			m_heroesData.Remove(hero.instanceID);
			m_heroes.Remove(hero);
		}
		
		public void SetGameVariables(GameVariables gv)
		{
			if (gv != null)
				gameVariables = gv;
		}
		
		/// <summary>
		/// The current hero always maps to the shared currentLocationState. Others get a lazily
		/// created state, and an unregistered ID throws from the dictionary indexer.
		/// </summary>
		private LocationState GetLocationState(string heroID)
		{
			if (heroID == currentHeroID)
				return currentLocationState;
			
			var hd = m_heroesData[heroID];
			if (hd.locState == null)
				hd.locState = new LocationState();
			
			return hd.locState;
		}
		
		private pellavel.store.Store GetStore(string heroID)
		{
			if (String.IsNullOrEmpty(heroID))
				return null;
			
			HeroData d;
			return m_heroesData.TryGetValue(heroID, out d) ? d.store : null;
		}
		
		public static bool IsQuestItem(GameItem gi)
		{
			return IsQuestItem(gi.itemID);
		}
		
		/// <summary>
		/// Quest items are recognised by the item_quest_ prefix.
		/// </summary>
		public static bool IsQuestItem(string itemID)
		{
			return itemID.StartsWith("item_quest_");
		}
		
		public bool HasQuestItem(string itemID)
		{
			return questItems.FirstOrDefault((id) => { return id == itemID; }) != null;
		}
		
		/// <summary>
		/// Returns false for an empty ID, a non-quest ID or a duplicate.
		/// </summary>
		public bool AddQuestItem(string itemID)
		{
			if (String.IsNullOrEmpty(itemID) || !IsQuestItem(itemID))
				return false;
			if (questItems.Contains(itemID))
				return false;
			questItems.Add(itemID);
			return true;
		}
		
		public bool RemoveQuestItem(string itemID)
		{
			if (String.IsNullOrEmpty(itemID) || !IsQuestItem(itemID))
				return false;
			if (!questItems.Contains(itemID))
				return false;
			questItems.Remove(itemID);
			return true;
		}
		
		/// <summary>
		/// These three IDs are serialized with the game, so the location can be restored after
		/// loading.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string currentLocationID
		{ get; private set; }
		[System.Runtime.Serialization.DataMember]
		public string currentEnterID
		{ get; private set; }
		[System.Runtime.Serialization.DataMember]
		public string previousLocationID
		{ get; private set; }
		
		/// <summary>
		/// True only once LoadCurrentLocation has run, not merely after EnterLocation.
		/// </summary>
		public bool onLocation { get { return currentLocation != null; } }
		
		private Location currentLocation
		{ get; set; }
		
		public bool currentLocationDungeon
		{ get; private set; }
		
		public bool currentLocationRandom
		{ get; private set; }
		
		public bool currentLocationMap
		{ get; private set; }
		
		public GameMode gameMode
		{ get; private set; }
		
		public bool multiplayer
		{ get; private set; }
		
		public bool master
		{ get; private set; }
		
		public Hero currentHero
		{ get; private set; }
		
		/// <summary>
		/// Requires SetHero first; with no current hero this dereferences null.
		/// </summary>
		public string currentHeroID { get { return currentHero.instanceID; } }
		
		private string currentDialogHeroID
		{ get; set; }
		
		public bool hasCurrentLocationSave { get { return HasLocationSave(currentLocationID); } }
		
		private bool onDialog { get { return !String.IsNullOrEmpty(currentDialogHeroID); } }
		
		public ILocation location { get { return currentLocation; } }
		
		public QuestSystem questSystem
		{ get; private set; }
		
		public ExperienceData experience
		{ get; private set; }
		
		float m_time;
		
		/// <summary>
		/// Returns a copy, so callers cannot change the shared quest list through it.
		/// </summary>
		public string[] questGameItems { get { return questItems.ToArray(); } }
		
		/// <summary>
		/// Two-way links: each actor ID maps to the item loid it holds, and each item loid maps to
		/// its holder. A null value means the entry has been released.
		/// </summary>
		private Dictionary<string, string> m_inHands = new Dictionary<string, string>();
	}
}
