/*
 * Drives the in-game HUD. Init wires window open and close callbacks, queued client events, game
 * events and player panels, restores saved tasks, and must run before ManualUpdate because it
 * creates the state machine. Each frame, ManualUpdate handles disconnection, the health bars, the
 * topmost window and the cancel key, then ticks a state machine whose Default_* and Dialog_*
 * handlers are named after the State values. Open windows sit in a list used as a stack: outside
 * coop the first one opened pauses the game, and closing the last one always unpauses it. Dialog
 * events build a DialogParams and switch to the Dialog state, which pauses the game. Save stores
 * the task IDs and pointer target per location so Init can rebuild them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.location;
using rpg.questsystem;
using Object = UnityEngine.Object;
using Input = pellavel.input.Input;
using Touch = pellavel.ui.Touch;
using static rpg.Coop;
using pellavel;
using pellavel.input;
using pellavel.ui;
using pellavel.unity;
using System.Runtime.Serialization;

namespace rpg.ui
{
	public class HUD : MonoBehaviour
	{
		/// <summary>
		/// Init destroys the joystick and every mobile control, so ManualUpdate only ticks the
		/// joystick while the Unity object still tests true.
		/// </summary>
		[SerializeField] Joystick _Joystick;
		[SerializeField] RectTransform[] _MobileControls;

		[Serializable]
		class Player
		{
			public GameObject _Object;
			public Image _Icon;
			public Text _Name;
			public Text _Health;
			public Slider _HealthBar;

			/// <summary>
			/// A null hero marks an unused slot: ManualUpdate skips it and RebuildPlayers clears
			/// it.
			/// </summary>
			[NonSerialized, HideInInspector] public rpg.gameitem.Hero hero;
			/// <summary>
			/// Last health value written to the texts, so they are only rewritten when the value
			/// changes. SetupPlayer resets it to 0.
			/// </summary>
			[NonSerialized, HideInInspector] public int currentHealth;
			/// <summary>
			/// Null for the local player outside coop. Slot 0 reads health from hero.uiHealth;
			/// every other slot reads it from this player.
			/// </summary>
			[NonSerialized, HideInInspector] public IPlayer player;
		}
		/// <summary>
		/// Slot 0 always shows the local hero. Init hides slots 1 to MAX_PLAYERS-1, so the array
		/// needs at least GlobalParams.MAX_PLAYERS entries.
		/// </summary>
		[SerializeField] Player[] _Players;

		/// <summary>
		/// Indexed by the player's coopID in SetupPlayer.
		/// </summary>
		[SerializeField] Sprite[] _PlayerIcons;

		[SerializeField] GameObject _ToggleInventoryEffect;
		[SerializeField] GameObject _ToggleSkillsNewLevel;
		/// <summary>
		/// Active while the local hero stands inside the trigger of a treasure that has not been
		/// dug yet.
		/// </summary>
		[SerializeField] GameObject _DigButtonEffect;
		[SerializeField] AudioClip _BackpackOverloadSound;
		[SerializeField] QuickPanel _QuickPanel;

		[SerializeField] Dialog _NPCDialog;
		[SerializeField] Dialog _NPCDialogAnswer;
		[SerializeField] Dialog _HeroDialog;
		[SerializeField] Dialog _HeroDialogAnswer;
		[SerializeField] Dialog _ExperienceDialog;

		[SerializeField] GotItemsWindow _GotItemWindow;

		[SerializeField] Window _DeathWindow;
		[SerializeField] Window _PauseWindow;

		[SerializeField] UINotification _Notification;

		[SerializeField] RectTransform _MapButton;
		/// <summary>
		/// Switched on when an item whose ID starts with "item_map_" goes into the backpack, or
		/// when a treasure location object is activated.
		/// </summary>
		[SerializeField] GameObject _MapButtonEffect;
		
		[SerializeField] UIMap _Map;
		[SerializeField] UIInventory _Inventory;
		[SerializeField] UISkills _Skills;
		
		[SerializeField] Window _DungeonEnterWindow;
		/// <summary>
		/// In coop, closing this window withdraws the local player's agreement to exit.
		/// </summary>
		[SerializeField] LevelCompleteWindow _ExitWindow;

		[SerializeField] DebugWindow _DebugWindow;
		[SerializeField] Button _DebugButton;

		[SerializeField] RectTransform _GameHUD;
		[SerializeField] Animator _GameHUDAnimator;

		[SerializeField] Canvas _Canvas;

		[SerializeField]
		ShopWindow _ShopWindow;

		[SerializeField] Window _DemoRequestKeyWindow;
		[SerializeField] Window _DemoExitDungeonWindow;

		[SerializeField] Window _DisconnectedWindow;
		/// <summary>
		/// In coop, refreshed from App.server.badConnection each time m_badConnectionTimer tests
		/// true, after which it is re-armed for one second.
		/// </summary>
		[SerializeField] GameObject _BadConnection;

		/// <summary>
		/// Set once the server leaves the game. From then on ManualUpdate only updates navigation.
		/// </summary>
		bool m_disconnected;
		/// <summary>
		/// Mirrors the hero's newLevel flag. Init seeds it with the opposite value, so the first
		/// Default_Update that has a hero sees a mismatch and syncs _ToggleSkillsNewLevel.
		/// </summary>
		bool m_newHeroLevel;

		/// <summary>
		/// Caches whether the pointer is shown, so SetActive is only called when that changes.
		/// </summary>
		bool m_hasTaskPoint;
		/// <summary>
		/// The task arrow block in Default_Update runs only while this is true.
		/// </summary>
		bool m_showTaskArrow;
		[Serializable]
		class TaskPointerParams
		{
			public RectTransform _Pointer;
			public Image _Image;
			public float _MaxRadius;
			public float _MinRadius;
			public float _MinDistToTarget;
			public float _MaxWordlDistToTarget;
		}
		[SerializeField] TaskPointerParams _TaskPointerParams;

		[Serializable]
		public class ResourceAnimParams
		{
			public AudioSource _Sound;
			public float _Amp = 100;
			public float _TimeScale = 3;
			public float _Time = 1;
			public float _Delay = 0.02f;
			public float _TimePhase = 0.2f;
			public float _TimePhaseScale = 1.5f;
			public float _ResourceSpinTime = 0.5f;
		}
		[SerializeField] ResourceAnimParams _ResourceAnimParams;
		
		/// <summary>
		/// Returns a copy, so callers cannot change m_tasks.
		/// </summary>
		public Task[] tasks { get { return m_tasks.ToArray(); }}

		public class Task
		{
			public QuestNode questNode;
			public TaskNode taskNode;

			public string descriptionID { get { return taskNode.GetTaskDescriptionID(); }}
			public string taskID { get { return taskNode.nodeID; }}
			public string objectID { get { return taskNode.objectPointerID; }}
			public float progress
			{
				get
				{
					if (questNode.complete) return 1;
					return taskNode.progress;
				}
			}
			public bool complete { get { return taskNode.complete || questNode.complete; }}

			public string questID { get { return questNode.nodeID; }}
			/// <summary>
			/// Quest hand-in NPC. When empty, the task is dropped as soon as M2A_TaskComplete
			/// arrives. Otherwise it stays until a dialog with that NPC starts or the NPC is
			/// missing or inactive.
			/// </summary>
			public string npcID { get { return questNode.npcToPassID; }}
			public bool pointer { get { return questNode.pointer; }}
			public bool questComplete { get { return questNode.complete; }}
		}

		public bool paused { get { return m_pause; }}
		/// <summary>
		/// True while at least one window is tracked as open.
		/// </summary>
		public bool onUI { get; private set; }

		/// <summary>
		/// Windows in opening order, without duplicates. The last entry is the topmost one: it gets
		/// ManualUpdate and the cancel key, and CloseCurrentWindow closes it.
		/// </summary>
		List<Window> m_openWindows = new List<Window>();
		
		WaitTimer m_badConnectionTimer = new WaitTimer();

		/// <summary>
		/// Drained one entry at a time by Default_Update, and only while the notification widget is
		/// hidden.
		/// </summary>
		Queue<NotificationData> m_notifications = new Queue<NotificationData>();
		/// <summary>
		/// Text and game time of the last notification shown, not queued. AddNotification drops the
		/// same text within 3 s: if "full" was shown at t=10, it is dropped at t=12 and accepted
		/// again at t=13.5.
		/// </summary>
		string m_lastNotificationText = String.Empty;
		const double NOTIFICATION_DUPLICATE_TIME = 3.0;
		double m_lastNotificationTime;

		/// <summary>
		/// Explicit pointer target set by M2A_TaskSetPointer. When non-empty it overrides the task
		/// list in GetTaskPoint, and it is saved and restored with the tasks.
		/// </summary>
		string m_taskPointerObjectID;

		/// <summary>
		/// Exit destination copied from the latest exitLocation event. DoExitLevelComplete and
		/// ExitLevel_Dungeon read it.
		/// </summary>
		string m_locationID;
		string m_enterID;

		bool m_locationComplete;

		/// <summary>
		/// Lets exitLocation through at most once per 1.5 s of game time.
		/// </summary>
		double m_lastLocationExitTime;

		Interactable_Treasure m_currentTreasure;

		public Canvas canvas { get { return _Canvas; }}

		public class ShopParams
		{
			public string shopName;
			public string npcName;
			public string npcIcon;
			public bool allowUpgrade;
			public bool allowSell;
		}

		Gameplay m_game;
		StateMachine<State> m_stateMachine;

		/// <summary>
		/// Fed by the local touch provider. Default_Update consumes the touches, and ManualUpdate
		/// clears them at the end of every frame, so touches that arrive during a dialog are
		/// dropped.
		/// </summary>
		TouchProcessor m_touchProcessor = new TouchProcessor();

		/// <summary>
		/// Tasks in the order they were added. GetTaskPoint walks this order and treats runs of
		/// consecutive tasks of one quest as a group.
		/// </summary>
		List<Task> m_tasks = new List<Task>();

		[DataContract]
		class HUDState
		{
			[DataMember] public string[] tasks { get; set; }
			[DataMember] public string taskPointerObjectID { get; set; }
		}

		/// <summary>
		/// While false, the window hotkeys and dig are ignored until the "appearGameHUD" client
		/// event plays the appear animation.
		/// </summary>
		bool m_hudVisible = true;

		/// <summary>
		/// One-time setup. It subscribes to every source before ending with Default(), so the first
		/// frame already runs in the Default state.
		/// </summary>
		public void Init(Gameplay game, LevelBase level)
		{
			m_game = game;

			var input = Input.CreateInputModule(submit: GameInput.submit, cancel: GameInput.cancel, move: GameInput.move);
			// Parented under the HUD, so the input module is destroyed together with it.
			input.transform.SetParent(transform);

			// Starts in None. Default can be entered from any state, while the only transition
			// added into Dialog comes from Default.
			m_stateMachine = new StateMachine<State>(this, State.None);
			m_stateMachine.AllowTransitionsFromAny(State.Default, null);
			m_stateMachine.AddTransition(State.Default, State.Dialog);

			// Every tracked window reports open and close here, which keeps m_openWindows, onUI
			// and the pause state in sync.
			_Inventory.onOpen += OnOpenWindow;
			_Inventory.onClose += OnCloseWindow;

			_Skills.onOpen += OnOpenWindow;
			_Skills.onClose += OnCloseWindow;

			_Map.onOpen += OnOpenWindow;
			_Map.onClose += OnCloseWindow;

			_DeathWindow.onOpen += OnOpenWindow;
			_DeathWindow.onClose += OnCloseWindow;

			_PauseWindow.onOpen += OnOpenWindow;
			_PauseWindow.onClose += OnCloseWindow;

			_ExitWindow.onOpen += OnOpenWindow;
			_ExitWindow.onClose += OnCloseWindow;

			_ShopWindow.onOpen += OnOpenWindow;
			_ShopWindow.onClose += OnCloseWindow;

			_DebugButton.gameObject.SetActive(false);

			_DemoRequestKeyWindow.Destroy();
			_DemoExitDungeonWindow.Destroy();

			Localization.LocalizeUI(gameObject);

			_Joystick.Destroy();
			// GetNonNull skips empty array slots before each control is destroyed.
			foreach (RectTransform rect in pellavel.utils.Array.GetNonNull(_MobileControls))
			{
				rect.Destroy();
			}

			GameTouchProvider touchProvider = ObjectCreator.CreateGameTouchProvider();
			touchProvider.localTouchProvider.OnTouchEvent += m_touchProcessor.ProcessTouch;

			// On a non-DunGen level the map is rendered as is. On a DunGen level, unvisited tiles
			// and the runtime objects outside visited tiles are hidden for the length of the
			// render.
			Level_DunGen dungenLevel = level as Level_DunGen;
			if (!dungenLevel)
			{
				_Map.Init(texture => m_game.RenderMap(texture, level.mapRenderBounds), GetTaskPoint, level);
			}
			else
			{
				_Map.Init(texture =>
				          {
					          List<GameObject> disabledList = new List<GameObject>(64);
					          List<DunGen.Tile> visitedTiles = new List<DunGen.Tile>(64);
					          List<Vector3> positions = new List<Vector3>(1024);
					          List<Transform> runtimeObjectTransforms = new List<Transform>(1024);

					          // Visited tiles stay visible and are collected for the bounds test
					          // below. Unvisited tiles that are active get deactivated and
					          // remembered.
					          foreach (var tile in dungenLevel.allTiles)
					          {
						          if (dungenLevel.IsTileVisited(tile))
						          {
							          visitedTiles.Add(tile);
							          continue;
						          }

						          GameObject tileGO = tile.gameObject;
						          // Tiles that were already inactive are not recorded, so the
						          // restore step does not switch them on.
						          if (!tileGO.activeInHierarchy) continue;

						          tileGO.SetActive(false);

						          disabledList.Add(tileGO);
					          }

					          // Runtime objects that lie outside every visited tile's bounds are
					          // moved 1000 units up so the render misses them. Their old positions
					          // go into a parallel list at the same index.
					          Vector3 FAR_AWAY = new Vector3(0.0f, 1000.0f, 0.0f);
					          foreach (Transform objTransform in level.runtimeObjectsRoot)
					          {
						          Vector3 objPosition = objTransform.position;
						          bool found = visitedTiles.Any(tile => tile.Placement.Bounds.Contains(objPosition));
						          if (found) continue;

						          runtimeObjectTransforms.Add(objTransform);
						          positions.Add(objTransform.position);

						          objTransform.position = FAR_AWAY;
					          }

					          // Everything hidden above is restored right after the render in the
					          // same call, so the scene looks unchanged once the map texture is
					          // built.
					          m_game.RenderMap(texture, level.mapRenderBounds);

					          disabledList.ForEach(t => t.SetActive(true));
					          for (int i = 0, count = runtimeObjectTransforms.Count; i < count; ++i)
					          {
						          runtimeObjectTransforms[i].position = positions[i];
					          }
				          }, GetTaskPoint, level);
			}

			// The local hero always takes slot 0, with the coop player object or null outside
			// coop.
			SetupPlayer(0, App.game.currentHero, App.isCoop ? App.coop.player : null);

			for (int i = 1; i < GlobalParams.MAX_PLAYERS; ++i)
			{
				_Players[i]._Object.SetActive(false);
			}

			// See m_newHeroLevel: the inverted value forces a sync on the first update.
			m_newHeroLevel = !App.game.currentHero.newLevel;

			_BadConnection.SetActive(false);
			if (App.isCoop)
			{
				// In coop, the first connection-quality check happens 5 s after Init.
				m_badConnectionTimer.Reset(5.0);
			}

			_Inventory.Init();
			_Skills.Init();

			_QuickPanel.Init();
			_QuickPanel.onPressSkill = index => game.UseSkill(index);

			// These client events are queued under the "HUD" handler name and drained by PopEvents
			// in Default_Update. They are only handled while the Default state runs and the local
			// hero is alive, or at any time in coop.
			ClientEvents.Subscribe(EVENT_HANDLER_NAME, new[] 
			{ 
				"open_shop",
				"open_window",
				"exitLocation",
				"appearGameHUD",
				"notification",
			});

			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogStart, this, (me, e) => me.BeginDialog(e.As<QHEvents.StartDialogParams>()));
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogSetSpeech, this, (me, e) => me.OnDialogEvent(e));
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogSetGiveItem, this, (me, e) => me.OnDialogEvent(e));
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogSetResource, this, (me, e) => me.OnDialogEvent(e));
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogEnd, this, (me, e) => me.OnDialogEvent(e));

			// Advances the dialog only when it belongs to another hero. For the local hero, the
			// Dialog widget's callback passed in SetSpeech calls NextSpeech.
			GameEvents.SubscribeForEvent(QHEventType.M2A_TalkReady, this, (me, e) => 
			{
				if (me.m_dialogParams != null && me.m_dialogParams.data.heroID != App.game.currentHeroID)
				{
					me.NextSpeech(e.receiver);
				}
			});

			// Events addressed to the local hero.
			GameEvents.SubscribeForReceiver(App.game.currentHeroID, this, (me, e) =>
			{
				switch (e.eventType)
				{
				case QHEventType.S2S_TakenFromBackpack:
					me._QuickPanel.UpdateSlots();
					break;

				case QHEventType.S2S_BackpackFull:
					me.AddNotification(Localization.GetUIText("notif_backpack_full"));
					break;

				case QHEventType.M2P_ItemPicked:
				{
					var param = e.As<QHEvents.ItemPickedParams>();
					if (param == null) break;
				}
				break;
				
				case QHEventType.S2S_OnPutToBackpack:
				{
					var param = e.As<QHEvents.PutToBackpackParams>();
					if (param == null) break;

					// Lights the inventory button when the new item beats the equipped one, then
					// refreshes the quick slots.
					me.CheckBetterItems(param.gameItem);
					me._QuickPanel.UpdateSlots();

					if (!string.IsNullOrEmpty(param.itemID) && param.itemID.StartsWith("item_map_"))
					{
						me._MapButtonEffect.SetActive(true);
					}
				}
				break;
				
				case QHEventType.S2S_DeathShown:
				{
					// In coop this returns without touching windows. Otherwise the loop runs once
					// per window that was open at the start; each CloseCurrentWindow removes the
					// topmost through OnCloseWindow, so two open windows mean two closes before
					// the game pauses and the death window opens.
					if (App.isCoop) return;
					for (int i = 0, count = me.m_openWindows.Count; i < count; ++i)
					{
						me.CloseCurrentWindow();
					}

					me.PauseGame(true);
					me._DeathWindow.OpenWindow();
				}
				break;
				}
			});
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_OnSecretFound, this, (me, e) =>
			{
				me.AddNotification(Localization.GetUIText("notif_secred_found"));
			});

			GameEvents.SubscribeForEvent(QHEventType.M2A_TaskGot, this, (me, e) =>
			{
				// e.asString carries the localization key of the notification, and e.receiver the
				// task node ID.
				me.AddNotification(new NotificationData(Localization.GetLocationText(e.asString), NotificationData.IconType.Default));
				me.AddTask(e.receiver);
			});

			GameEvents.SubscribeForEvent(QHEventType.M2A_TaskComplete, this, (me, e) =>
			{
				me.AddNotification(new NotificationData(Localization.GetLocationText((string)e.data), NotificationData.IconType.Task));
				// Only tasks without a hand-in NPC are removed here. Tasks with one wait for
				// BeginDialog or the NPC check in Default_Update.
				var task = me.m_tasks.Find(t => t.taskID == e.receiver);
				if (task == null) return;

				if (string.IsNullOrEmpty(task.npcID))
				{
					me.m_tasks.Remove(task);
					me._Inventory.tasks = me.m_tasks.ToArray();
				}
			});
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_TaskSetPointer, this, (me, e) => me.m_taskPointerObjectID = e.asString);
			
			GameEvents.SubscribeForEvent(QHEventType.M2A_OnTriggerEnter, this, (me, e) => me.OnTrigger(e));
			GameEvents.SubscribeForEvent(QHEventType.M2A_OnTriggerExit, this, (me, e) => me.OnTrigger(e));

			GameEvents.SubscribeForEvent(QHEventType.A2M_LocationObjectActivate, this, (me, e) =>
			{
				// e.data is the activation flag, so deactivation is ignored.
				if (!(bool)e.data) return;

				ILocationObject locationObject = App.game.location.GetObject(e.receiver);
				if (locationObject != null && locationObject.behaviorType == BehaviorType.iTreasure)
				{
					me._MapButtonEffect.gameObject.SetActive(true);
				}
			});

			GameEvents.SubscribeForEvent(QHEventType.S2S_ExitLocation, this, (me, e) =>
			{
				// Only the local hero's exits are forwarded, and only while the gameplay hero
				// exists and 1.5 s have passed. Exits at t=10, 11 and 11.6 forward the first and
				// the last.
				if (e.receiver != App.game.currentHeroID) return;
				if (me.m_game.hero && me.m_lastLocationExitTime + 1.5 < GameTime.gameTime)
				{
					me.m_lastLocationExitTime = GameTime.gameTime;
					ClientEvents.SendEvent("exitLocation", e);
				}
			});

			if (App.isCoop)
			{
				// Removed again in OnDestroy.
				App.coop.onPlayerReady += OnCoopPlayerReady;
				App.server.onPlayerDisconnected += OnPlayerDisconnected;
				RebuildPlayers();
			}

			// Restores the tasks saved for this location. AddTask drops IDs that no longer resolve
			// to a task node whose first input is a quest node.
			HUDState hudState = App.game.gameVariables.GetLevelVariables(App.game.currentLocationID).GetVariable<HUDState>("hud", null);
			if (hudState != null)
			{
				if (hudState.tasks != null)
				{
					hudState.tasks.ForEach(t => AddTask(t));
				}
				m_taskPointerObjectID = hudState.taskPointerObjectID;
			}

			// The HUD starts hidden in "level_tutorial_v2" while the hero has no weapon.
			// m_hudVisible was just set to false, so the trigger here is always "Off".
			if (!App.game.currentHero.weapon && App.game.currentLocationID == "level_tutorial_v2")
			{
				m_hudVisible = false;
				_GameHUDAnimator.SetTrigger(m_hudVisible ? "On" : "Off");
			}

			Default();
		}

		void OnDestroy()
		{
			if (App.isCoop)
			{
				App.coop.onPlayerReady -= OnCoopPlayerReady;
				App.server.onPlayerDisconnected -= OnPlayerDisconnected;
			}
		}

		public void AddNotification(string text)
		{
			if (string.IsNullOrEmpty(text)) return;

			AddNotification(new NotificationData(text));
		}
		public void AddNotification(NotificationData n)
		{
			// Null notifications and empty texts are ignored.
			if (n == null || string.IsNullOrEmpty(n.text)) return;

			if (n.text == m_lastNotificationText && GameTime.gameTime - m_lastNotificationTime < NOTIFICATION_DUPLICATE_TIME) return;

			m_notifications.Enqueue(n);
		}
		
		/// <summary>
		/// Stores only the task IDs and the pointer target under "hud" for the given location. Init
		/// resolves the IDs again through the quest system.
		/// </summary>
		public void Save(string locationID)
		{
			HUDState state = new HUDState();

			var tasks = new List<string>(m_tasks.Count);
			m_tasks.ForEach(t => tasks.Add(t.taskID));

			state.tasks = tasks.ToArray();
			state.taskPointerObjectID = m_taskPointerObjectID;
			
			App.game.gameVariables.GetLevelVariables(locationID).SetVariable("hud", state);
		}

		public void ManualUpdate(float dt)
		{
			// Runs before the disconnect check, so navigation keeps working on the disconnected
			// window.
			NavigationBuilder.Update();

			if (m_disconnected) return;

			// Runs once: it pauses, shows the disconnected window, saves coop progress and sets
			// m_disconnected so later frames stop at the check above.
			if (!App.server.inGame)
			{
				PauseGame(true);
				_DisconnectedWindow.OpenWindow();
				App.SaveCoop();

				m_disconnected = true;

				return;
			}
			
			if (m_badConnectionTimer)
			{
				_BadConnection.SetActive(App.server.badConnection);
				m_badConnectionTimer.Reset(1.0);
			}

			// The passed dt is replaced by GameTime.realDeltaTime, so windows and states keep
			// their own update step even while the game is paused.
			dt = GameTime.realDeltaTime;
			
			if (_Joystick) _Joystick.ManualUpdate();

			for (int i = 0; i < _Players.Length; ++i)
			{
				var player = _Players[i];
				if (!player.hero) continue;

				// The comparison happens before the clamp below, so a negative value never equals
				// the stored 0 and the texts are rewritten every frame with 0.
				int health = i == 0 ? player.hero.uiHealth : player.player.health;
				if (health != player.currentHealth)
				{
					if (health < 0) health = 0;
					player.currentHealth = health;
					player._Health.text = health.ToString();
					player._HealthBar.maxValue = player.hero.maxHealth;
					player._HealthBar.value = health;
					// If the local hero has died while the inventory is the topmost window, it is
					// closed.
					if (!player.hero.alive && player.hero == App.game.currentHero && m_openWindows.LastOrDefault() == _Inventory)
					{
						CloseCurrentWindow();
					}
				}
			}

			// Only the topmost window is updated.
			Window window = m_openWindows.LastOrDefault();
			if (window) window.ManualUpdate(dt);

			// The topmost window, other than the death window, gets OnCancel first. It is closed
			// only when OnCancel returns false.
			if (GameInput.cancel.down)
			{
				Window lastWindow = m_openWindows.LastOrDefault();
				if (lastWindow && lastWindow != _DeathWindow && !lastWindow.OnCancel())
				{
					CloseCurrentWindow();
				}
			}

			m_stateMachine.ManualUpdate(dt);

			m_touchProcessor.ClearTouches();
		}

		public void DoAction()
		{
		}
		public void OnAction(bool on)
		{
			m_game.OnAction(on);
		}
		public void Dig()
		{
			m_game.Dig();
		}

		bool m_pause;

		/// <summary>
		/// Repeated calls with the same value do nothing. Resuming also refreshes the quick slots.
		/// </summary>
		public void PauseGame(bool pause)
		{
			if (pause == m_pause) return;

			m_pause = pause;
			m_game.Pause(pause);

			if (!pause) _QuickPanel.UpdateSlots();
		}

		public void SetLanguage(string langCode)
		{
			App.SetLanguage(langCode);
		}

		public void Exit()
		{
			if (App.isCoop) App.SaveCoop();
			App.LoadMainMenu();
		}
		public void HeroDied_RestartLevel()
		{
			App.LoadLevel(App.game.currentLocationID, App.game.currentEnterID);
		}
		public void HeroDied_LoadCamp()
		{
			App.LoadCamp(true);
		}
		/// <summary>
		/// In coop this only casts the local vote; the master leaves in Default_Update once every
		/// player agrees. Outside coop it leaves at once.
		/// </summary>
		public void ExitLevel_LevelComplete()
		{
			if (App.isCoop)
			{
				App.coop.AgreeToExit(true);
			}
			else
			{
				DoExitLevelComplete();
			}
		}

		/// <summary>
		/// Sends the completion event only for a completed random dungeon. The destination is the
		/// stored location, or the map when that is empty or "level_map".
		/// </summary>
		void DoExitLevelComplete()
		{
			if (m_locationComplete && App.game.currentLocationDungeon && App.game.currentLocationRandom)
			{
				QHEvents.SendM2A_LocationComplete(App.game.currentLocationID);
			}

			if (!string.IsNullOrEmpty(m_locationID) && m_locationID != "level_map")
			{
				App.LoadLevel(m_locationID, m_enterID);
			}
			else
			{
				App.LoadMap();
			}
		}
		public void ExitLevel_LoadCamp()
		{
			App.LoadCamp(true);
		}
		/// <summary>
		/// Unlike DoExitLevelComplete, this sends no completion event and treats "level_map" like
		/// any other location ID.
		/// </summary>
		public void ExitLevel_Dungeon()
		{
			if (string.IsNullOrEmpty(m_locationID))
				App.LoadMap();
			else
				App.LoadLevel(m_locationID, m_enterID);
		}
		public void UI_DisconnectedOk()
		{
			App.LoadMainMenu();
		}

		/// <summary>
		/// Closes the topmost window. Removing it from the list happens in OnCloseWindow through
		/// the window's onClose callback.
		/// </summary>
		public void CloseCurrentWindow()
		{
			if (m_openWindows.Count == 0) return;

			Window window = m_openWindows.Last();
			window.CloseWindow();
		}

		void OnOpenWindow(Window window)
		{
			// Null windows and windows already listed are ignored. In coop, opening a window never
			// pauses the game.
			if (!window || m_openWindows.Contains(window)) return;

			m_openWindows.Add(window);

			onUI = true;

			if (!App.isCoop)
				PauseGame(true);
		}
		void OnCloseWindow(Window window)
		{
			// Every close clears input state and navigation selection. Closing the last window
			// unpauses and clears onUI.
			if (!window || !m_openWindows.Contains(window)) return;

			if (App.isCoop && window == _ExitWindow)
			{
				App.coop.AgreeToExit(false);
			}

			m_openWindows.Remove(window);		
			GameInput.ClearInputState();
			NavigationBuilder.ClearSelection();

			if (m_openWindows.Count == 0)
			{
				PauseGame(false);
				onUI = false;
			}
		}

		/// <summary>
		/// Returns true when the press toggled this window. While a different window is open it
		/// opens nothing and returns false, so Default_Update tries the next hotkey: with the
		/// inventory open, pressing pause has no effect.
		/// </summary>
		bool ControlWindow(IInputAction action, Window window)
		{
			if (!action.down) return false;
			
			if (m_openWindows.Contains(window)) // if window was opened, than close
			{
				window.CloseWindow();
			}
			else if (m_openWindows.Count == 0)
			{
				window.OpenWindow();
			}
			else
			{
				return false;
			}

			return true;
		}

		void OnTrigger(IEvent e)
		{
			// Only the local hero entering or leaving an undug treasure's trigger changes the dig
			// effect and m_currentTreasure.
			var param = e.As<QHEvents.OnTriggerParam>();
			if (param == null || param.loid != App.game.currentHeroID) return;

			Interactable_Treasure interactable = App.game.location.GetBehavior<Interactable_Treasure>(e.receiver);
			if (!interactable || interactable.digged) return;
			
			bool triggered = e.eventType == QHEventType.M2A_OnTriggerEnter;

			_DigButtonEffect.SetActive(triggered);
			m_currentTreasure = triggered ? interactable : null;
		}

		void SetupPlayer(int playerIndex, rpg.gameitem.Hero hero, IPlayer player)
		{
			// A null hero leaves the slot unchanged. The name is hidden when there is no coop
			// player, and icons are chosen by coopID.
			if (!hero) return;

			Player playerUI = _Players[playerIndex];
			
			playerUI.hero = hero;
			playerUI.player = player;

			if (player == null)
			{
				playerUI._Name.gameObject.SetActive(false);
			}
			else
			{
				playerUI._Icon.sprite = _PlayerIcons[player.coopID];
				playerUI._Name.text = player.name;
			}
			
			playerUI._HealthBar.minValue = 0.0f;
			playerUI._HealthBar.maxValue = hero.maxHealth;

			// Zero makes the next ManualUpdate rewrite the texts, unless health is exactly 0.
			playerUI.currentHealth = 0;

			if (playerUI._Object)
			{
				playerUI._Object.SetActive(true);
			}
		}

		void OnCoopPlayerReady(IPlayer player)
		{
			RebuildPlayers();
		}

		void OnPlayerDisconnected(int playerID)
		{
			RebuildPlayers();
		}

		/// <summary>
		/// playersCount is taken before the local player is removed. With coopIDs 2 (local), 0 and
		/// 1 it is 3: slot 1 gets coop 0, slot 2 gets coop 1, and slots 3 and up are cleared.
		/// </summary>
		void RebuildPlayers()
		{
			List<IPlayer> players = App.coop.players.ToList();
			int playersCount = players.Count;
			players.RemoveAll(p => p.hero.instanceID == App.game.currentHeroID);
			players.Sort((p1, p2) => p1.coopID.CompareTo(p2.coopID));

			SetupPlayer(0, App.game.currentHero, App.coop.player);
			for (int i = 1; i < playersCount; ++i)
			{
				IPlayer player = players[i - 1];
				SetupPlayer(i, player.hero, player);
			}
			for (int i = playersCount; i < GlobalParams.MAX_PLAYERS; ++i)
			{
				Player playerUI = _Players[i];
				playerUI.hero = null;
				playerUI._Object.SetActive(false);
			}
		}

		const string EVENT_HANDLER_NAME = "HUD";

		void ClearFocus()
		{
			NavigationBuilder.ClearSelection();
		}

		enum State
		{
			None,

			Default,
			Dialog,
		}
		class DefaultParams
		{
		}

		/// <summary>
		/// Enters the Default state with fresh, empty params.
		/// </summary>
		void Default()
		{
			DefaultParams p = new DefaultParams();

			m_stateMachine.SetState(State.Default, p);
		}
		void Default_Enter(DefaultParams p)
		{
			ClearFocus();
		}
		/// <summary>
		/// Touches reach the game first. Outside coop, a dead local hero stops the update before
		/// notifications, client events, tasks, hotkeys and the exit check.
		/// </summary>
		void Default_Update(float dt, DefaultParams p)
		{
			foreach (Touch touch in m_touchProcessor.touches)
			{
				m_game.ProcessTouch(touch);
			}

			rpg.gameobject.Hero hero = m_game.hero;
			if (!App.isCoop && !App.game.currentHero.alive) return;

			_Notification.ManualUpdate(GameTime.gameDeltaTime);
			// Shows at most one notification at a time and records it for the duplicate check in
			// AddNotification.
			if (m_notifications.Count > 0 && _Notification.hidden)
			{
				var n = m_notifications.Dequeue();
				_Notification.Show(n);
				m_lastNotificationText = n.text;
				m_lastNotificationTime = GameTime.gameTime;
			}

			if (hero && m_newHeroLevel != hero.hero.newLevel)
			{
				m_newHeroLevel = !m_newHeroLevel;
				_ToggleSkillsNewLevel.gameObject.SetActive(m_newHeroLevel);
				if (m_newHeroLevel)
				{
					ObjectCreator.CreateEffect_HeroNewLevel(hero.transform);
				}
			}

			if (m_currentTreasure && m_currentTreasure.digged)
			{
				m_currentTreasure = null;
				_DigButtonEffect.SetActive(false);
			}

			ClientEvents.PopEvents(EVENT_HANDLER_NAME, "notification", delegate(object data) { AddNotification((string)data); });
			ClientEvents.PopEvents(EVENT_HANDLER_NAME, "open_shop", delegate(object data)
			{				
				ShopParams shopData = (ShopParams)data;
				string[] items = null;
				// Maps shopName to a list from GlobalParams.shop. Any other name returns without
				// opening the shop.
				if (shopData.shopName == "smith")
				{
					items = GlobalParams.shop.smithItems;
				}
				else if (shopData.shopName == "huckster")
				{
					items = GlobalParams.shop.hucksterItems;
				}
				else if (shopData.shopName == "worker")
				{
					items = GlobalParams.shop.workerItems;
				}
				else if (shopData.shopName == "boiler")
				{
					items = GlobalParams.shop.boilerItems;
				}
				else
				{
					return;
				}

				_ShopWindow.Reset(shopData.shopName, items, Localization.GetSubstitution(shopData.npcName), shopData.npcIcon, shopData.allowUpgrade, shopData.allowSell, camera:_Canvas.worldCamera);
				_ShopWindow.OpenWindow();
			});
			ClientEvents.PopEvents(EVENT_HANDLER_NAME, "open_window", delegate(object data)
			{
			});
			ClientEvents.PopEvents(EVENT_HANDLER_NAME, "appearGameHUD", delegate(object data)
			{
				if (m_hudVisible) return;
				m_hudVisible = true;
				_GameHUDAnimator.Play("Appear");
			});
			
			// Iterates backwards so that RemoveAt does not skip entries. A completed task is
			// dropped once its NPC is missing or inactive.
			for (int i = m_tasks.Count - 1; i >= 0; --i)
			{
				var task = m_tasks[i];
				if (!task.complete) continue;
				var npc = App.game.location.GetObject(task.npcID);
				if (npc == null || !npc.active)
				{
					m_tasks.RemoveAt(i);
					_Inventory.tasks = m_tasks.ToArray();
				}
			}

			if (m_showTaskArrow)
			{
				// The screen points of the task and the hero are mapped into the pointer parent's
				// local space for placement. The direction comes from camera-space points, and the
				// signed angle ranges from -180 to 180 degrees.
				Vector3 taskPosition;
				bool hasTaskPoint = GetTaskPoint(out taskPosition);
				if (hasTaskPoint != m_hasTaskPoint)
				{
					_TaskPointerParams._Pointer.gameObject.SetActive(hasTaskPoint);
					m_hasTaskPoint = hasTaskPoint;
				}

				if (hasTaskPoint && hero)
				{
					Camera worldCamera = m_game.heroCamera.camera;
					Camera canvasCam = _Canvas.worldCamera;

					Vector3 offset = new Vector3(0.0f, 1.0f, 0.0f);
					Vector2 point = worldCamera.WorldToScreenPoint(taskPosition + offset);
					Vector2 heroPoint = worldCamera.WorldToScreenPoint(hero.transform.position+offset);
					RectTransformUtility.ScreenPointToLocalPointInRectangle(_TaskPointerParams._Pointer.parent as RectTransform, point, canvasCam, out point);
					RectTransformUtility.ScreenPointToLocalPointInRectangle(_TaskPointerParams._Pointer.parent as RectTransform, heroPoint, canvasCam, out heroPoint);

					Vector2 taskPoint = worldCamera.worldToCameraMatrix.MultiplyPoint(taskPosition);
					Vector2 heroCameraPoint = worldCamera.worldToCameraMatrix.MultiplyPoint(hero.transform.position);

					float dist;
					Vector2 dir = Helpers.GetDir2(heroCameraPoint, taskPoint, out dist);
					float ang = Vector2.Angle(dir, Vector2.right);
					if (dir.y < 0.0f) ang = -ang;
					float ang0 = ang * Mathf.Deg2Rad;
					float q, r;
					// Beyond the world limit, the radius and q are both _MaxRadius. Otherwise,
					// with min 50, max 150, minDist 30 and q=90: r=Lerp(50,150,0.6)=110, q becomes
					// 60 and r is capped to 60, so the arrow stops short of the target.
					if (dist > _TaskPointerParams._MaxWordlDistToTarget)
					{
						r = q = _TaskPointerParams._MaxRadius;
					}
					else
					{
						q = (heroPoint - point).magnitude;
						r = Mathf.Lerp(_TaskPointerParams._MinRadius, _TaskPointerParams._MaxRadius, q / _TaskPointerParams._MaxRadius);
						q -= _TaskPointerParams._MinDistToTarget;
						if (r > q) r = q;
					}

					_TaskPointerParams._Pointer.localPosition = heroPoint + new Vector2(Mathf.Cos(ang0), Mathf.Sin(ang0)) * r;
					// Rotating by ang−90 degrees lines the pointer's local up axis up with dir.
					_TaskPointerParams._Pointer.localRotation = Quaternion.AngleAxis(ang - 90.0f, Vector3.forward);

					// Alpha fades as the arrow nears the target. In the example above it is
					// Clamp01((60−50)/150), about 0.07.
					float a = Mathf.Clamp01((q - _TaskPointerParams._MinRadius) / _TaskPointerParams._MaxRadius);
					_TaskPointerParams._Image.CrossFadeAlpha(a, 0.0f, ignoreTimeScale: false);
				}
			}
			
			if (m_hudVisible)
			{
				// Hotkeys are checked in order, and the first one that toggles a window ends the
				// chain, so dig only runs when no window hotkey acted this frame.
				if (ControlWindow(GameInput.pause, _PauseWindow)) { }
				else if (ControlWindow(GameInput.inventory, _Inventory)) { }
				else if (ControlWindow(GameInput.skills, _Skills)) { }
				else if (ControlWindow(GameInput.map, _Map)) { }
				else if (GameInput.dig.down)
				{
					Dig();
				}
			}

			// Stores the destination and completion flag for the exit methods, then opens the exit
			// window with the local hero's loot.
			ClientEvents.PopEvents(EVENT_HANDLER_NAME, "exitLocation", delegate(object data)
			{
				var e = (IEvent)data;
				var param = e.As<QHEvents.ExitLocationParam>();
				if (param == null) return;

				m_locationID = param.locationID;
				m_enterID = param.enterID;
				m_locationComplete = param.locationComplete;

				_ExitWindow.Init(App.game.GetCurrentLocationLoot(App.game.currentHeroID), param.locationID);
				_ExitWindow.OpenWindow();
			});

			// Checked every frame on the master: once every coop player has agreed, the level is
			// left.
			if (App.isMaster && App.isCoop)
			{
				if (App.coop.players.All(player => player.agreedToExit))
				{
					DoExitLevelComplete();
				}
			}
		}
		void Default_Leave(DefaultParams p)
		{
			GameInput.ClearInputState();
			ClearFocus();
		}

		/// <summary>
		/// Lights the inventory button when a weapon has more damage or a hat more armor than the
		/// equipped one, or when that slot is empty. Equal values do not count.
		/// </summary>
		void CheckBetterItems(object item)
		{
			var hero = App.game.currentHero;
			var weapon = item as Weapon;
			if (weapon)
			{
				if (!hero.weapon || hero.weapon.damage < weapon.damage)
				{
					_ToggleInventoryEffect.SetActive(true);
				}
				return;
			}

			var hat = item as Hat;
			if (hat)
			{
				if (!hero.hat || hero.hat.armor < hat.armor)
				{
					_ToggleInventoryEffect.SetActive(true);
				}
			}
		}

		void AddTask(string taskNodeID)
		{
			// Already-listed IDs are ignored, and so are nodes that are not TaskNodes or whose
			// first input is not a QuestNode.
			var t = m_tasks.Find(o => o.taskID == taskNodeID);
			if (t != null) return;

			TaskNode taskNode = App.game.questSystem.GetNodeInChildren(taskNodeID) as TaskNode;
			if (taskNode == null) return;

			QuestNode questNode = taskNode.inNodes[0] as QuestNode;
			if (questNode == null) return;
			
			t = new Task();
			t.taskNode = taskNode;
			t.questNode = questNode;

			m_tasks.Add(t);
			
			_Inventory.tasks = m_tasks.ToArray();
		}

		bool GetTaskPos(TaskNode task, out Vector3 pos)
		{
			pos = Vector3.zero;
			// A null task yields false with a zero position.
			return task != null ? GetLocationObjectPos(task.objectPointerID, out pos) : false;
		}

		bool GetTaskPoint(out Vector3 taskPosition)
		{
			taskPosition = Vector3.zero;
			bool hasTaskPos = false;

			// An explicit pointer target wins. If that object is not found the result is false,
			// with no fallback to the task list.
			if (!string.IsNullOrEmpty(m_taskPointerObjectID))
			{
				hasTaskPos = GetLocationObjectPos(m_taskPointerObjectID, out taskPosition);
				return hasTaskPos;
			}
			else
			{
				// Walks runs of same-quest tasks. An incomplete pointer task with an objectID is
				// the target. A run ending in completed tasks points at its quest's NPC. With Q1
				// [complete, complete] followed by Q2 [incomplete pointer task], the Q1 NPC wins.
				Task lastNPC = null;
				string currentQuest = null;
				foreach (var t in m_tasks)
				{
					if (t.questID != currentQuest)
					{
						if (lastNPC != null && lastNPC.pointer && !string.IsNullOrEmpty(lastNPC.npcID))
						{
							hasTaskPos = GetLocationObjectPos(lastNPC.npcID, out taskPosition);
							break;
						}

						currentQuest = t.questID;
						lastNPC = null;
					}

					if (t.complete)
					{
						lastNPC = t;
					}
					else
					{
						// An incomplete task resets the pending NPC, so only trailing completed
						// tasks of a run lead to the NPC.
						lastNPC = null;
						if (t.pointer && !string.IsNullOrEmpty(t.objectID))
						{
							hasTaskPos = GetLocationObjectPos(t.objectID, out taskPosition);
							break;
						}
					}
				}

				// Covers a final run that ends with completed tasks.
				if (lastNPC != null && lastNPC.pointer && !string.IsNullOrEmpty(lastNPC.npcID))
				{
					hasTaskPos = GetLocationObjectPos(lastNPC.npcID, out taskPosition);
				}
			}

			return hasTaskPos;
		}

		bool GetLocationObjectPos(string objectID, out Vector3 pos)
		{
			pos = Vector3.zero;
			ILocationObject locationObject = App.game.location.GetObject(objectID);
			// Returns false with a zero position when the object is not in the current location.
			if (locationObject == null) return false;

			pos = locationObject.transform.position.asVector;
			return true;
		}

		class DialogParams
		{
			public QHEvents.StartDialogParams data;
			public string senderID;
			public Dialog currentDialog;
			public Dialog prevDialog;
			public List<pellavel.Tuple<GameItem, int>> gotItems = new List<pellavel.Tuple<GameItem, int>>();
			public bool initialized;
		}
		/// <summary>
		/// Null outside a dialog. The TalkReady handler and OnDialogEvent check it before use.
		/// </summary>
		DialogParams m_dialogParams;

		void BeginDialog(QHEvents.StartDialogParams data)
		{
			if (data == null) return;

			// Drops quest-complete tasks handed in to this NPC. m_dialogParams is set before
			// NextSpeech, which reads it to request the first speech.
			m_tasks.RemoveAll(t => t.questComplete && t.npcID == data.npcID);
			_Inventory.tasks = m_tasks.ToArray();

			m_dialogParams = new DialogParams();
			m_dialogParams.data = data;
			m_dialogParams.senderID = data.senderID;

			NextSpeech(null);
			m_stateMachine.SetState(State.Dialog, m_dialogParams);
		}

		void OnDialogEvent(IEvent e)
		{
			// Only events for the NPC of the running dialog are handled.
			if (m_dialogParams == null || m_dialogParams.data.npcID != e.receiver) return;

			switch (e.eventType)
			{
				case QHEventType.M2A_DialogSetSpeech:
				{
					QHEvents.DialogSpeechParams param = e.As<QHEvents.DialogSpeechParams>();
					m_dialogParams.senderID = param.senderID;
					SetSpeech(param);
				}
				break;

				case QHEventType.M2A_DialogSetGiveItem:
				{
					QHEvents.DialogSetGiveItemParams param = e.As<QHEvents.DialogSetGiveItemParams>();
					GameItem item = GameItemManager.CreateGameItem(param.itemID);
					// Only items that GameItemManager could create are buffered, together with
					// their amounts.
					if ((bool)item)
					{
						m_dialogParams.gotItems.Add(new pellavel.Tuple<GameItem, int>(item, param.amount));
					}
				}
				break;

				case QHEventType.M2A_DialogEnd:
				{
					m_dialogParams.senderID = e.asString;
					EndDialog();
				}
				break;
			}
		}

		void NextSpeech(string senderID)
		{
			// After a request, currentDialog is null and prevDialog is set, so a second call
			// before the next speech arrives returns here. Only the hero that owns the dialog
			// sends A2M_NextDialog.
			if (m_dialogParams.currentDialog == null && m_dialogParams.prevDialog != null) return;

			if (string.IsNullOrEmpty(senderID)) senderID = m_dialogParams.senderID;

			m_dialogParams.prevDialog = m_dialogParams.currentDialog;
			m_dialogParams.currentDialog = null;
			
			if (m_dialogParams.data.heroID == App.game.currentHeroID)
			{
				QHEvents.SendA2M_NextDialog(senderID, App.game.currentHeroID);
			}
		}

		void EndDialog()
		{
			// Closes the widget moved aside by the last NextSpeech, drops the dialog state and
			// returns to Default, whose Dialog_Leave unpauses.
			if (m_dialogParams.prevDialog)
			{
				m_dialogParams.prevDialog.Close();
			}

			m_dialogParams = null;
			Default();
		}

		void SetSpeech(QHEvents.DialogSpeechParams speech)
		{
			if (m_dialogParams.prevDialog)
			{
				m_dialogParams.prevDialog.SetVisible(false);
				m_dialogParams.prevDialog = null;
			}

			// A widget is chosen only when none is current: buffered items take priority, then an
			// experience speech, then the branch and actor flags. The first widget is opened, and
			// later ones are made visible again.
			if (!m_dialogParams.currentDialog)
			{
				Dialog dialog;
				if (m_dialogParams.gotItems.Count > 0)
				{
					dialog = _GotItemWindow;
				}
				else if (!string.IsNullOrEmpty(speech.experienceID))
				{
					dialog = _ExperienceDialog;
				}
				else
				{
					if (speech.branch)
					{
						dialog = speech.actorHero ? _HeroDialogAnswer : _NPCDialogAnswer;
					}
					else
					{
						dialog = speech.actorHero ? _HeroDialog : _NPCDialog;
					}
				}

				m_dialogParams.currentDialog = dialog;
				m_dialogParams.currentDialog.ReinitDialog(m_dialogParams.data, NextSpeech);

				if (m_dialogParams.gotItems.Count > 0)
				{
					foreach (var kv in m_dialogParams.gotItems)
					{
						_GotItemWindow.AddItem(kv.item1, kv.item2);
					}
					m_dialogParams.gotItems.Clear();
				}

				if (!string.IsNullOrEmpty(speech.experienceID))
				{
					// Experience speeches have their text replaced by "@" plus the experience
					// value and are forced to branch.
					speech.text = "@" + App.game.experience.GetExperience(speech.experienceID).ToString();
					speech.branch = true;
				}

				if (m_dialogParams.initialized)
				{
					m_dialogParams.currentDialog.SetVisible(true);
				}
				else
				{
					m_dialogParams.currentDialog.Open();
					m_dialogParams.initialized = true;
				}
			}

			m_dialogParams.currentDialog.SetSpeech(speech, m_dialogParams.senderID);
		}

		void Dialog_Enter(DialogParams p)
		{
			PauseGame(true);
		}
		/// <summary>
		/// Updates only the current widget, using the real-time dt from ManualUpdate.
		/// </summary>
		void Dialog_Update(float dt, DialogParams p)
		{
			if (m_dialogParams.currentDialog)
			{
				m_dialogParams.currentDialog.ManualUpdate(dt);
			}
		}
		void Dialog_Leave(DialogParams p)
		{
			// Clears input and unpauses when the dialog state ends.
			GameInput.ClearInputState();
			PauseGame(false);
		}
	}
}
