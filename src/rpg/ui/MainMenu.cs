/*
 * Builds and runs the main menu: one list of single-player saves and one list of coop entries,
 * each ending in a new-game slot, plus a stack of modal windows, gamepad navigation and the coop
 * server connection. Init must run first; until it does, Update does nothing. Toggling coop drives
 * the path ConnectCoop, then RequestCoopGameList, then the server's list-updated event, then
 * RebuildCoopGameList, which adds and removes slots for hosted games. Picking a slot leads through
 * PlaySave_Single, PlaySave_Coop or JoinGame, which chain window callbacks before App starts the
 * game. Menu state in MenuData is written out whenever SaveSettings runs.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using pellavel;
using pellavel.unity;
using System.Collections.Generic;
using UnityEngine.UI;
using Steamworks;
using System.Linq;
using System.Net.Sockets;

namespace rpg.ui
{
	/// <summary>
	/// Each window in the serialized fields reports open and close through its events, so
	/// m_openWindows always mirrors which of them are showing.
	/// </summary>
	public class MainMenu : SceneEditorLoader
	{
		[SerializeField]
		OptionsWindow _Options;
		[SerializeField]
		NewsWindow _News;
		[SerializeField]
		ChangelogWindow _ChangelogWindow;
		[SerializeField]
		Window _jalroDex;
		[SerializeField]
		CreateCoopWindow _CreateCoopWindow;
		[SerializeField]
		SelectHeroWindow _SelectHeroWindow;
		[SerializeField]
		EnterPasswordWindow _EnterPasswordWindow;
		[SerializeField]
		EnterTextWindow _EnterPlayerNameWindow;
		[SerializeField]
		ConnectingWindow _ConnectingWindow;
		[SerializeField]
		MessageWindow _ErrorWindow;
		[SerializeField]
		GameObject _HasNewsSign;
		[SerializeField]
		Text _GameVersion;
		[SerializeField]
		RectTransform _SingleGames;
		[SerializeField]
		ScrollRect _SingleGamesScrollRect;
		[SerializeField]
		RectTransform _CoopGames;
		[SerializeField]
		ScrollRect _CoopGamesScrollRect;
		[SerializeField]
		GameObject _NoInternet;
		[SerializeField]
		GameSlot _GameSlotPrefab;
		[SerializeField]
		Toggle _ToggleCoop;
		[SerializeField]
		Toggle _ToggleInternet;
		[SerializeField]
		Toggle _ToggleLan;
		[SerializeField]
		Canvas _Canvas;

		[Serializable]
		class SaveSlot
		{
			public Text _Name;
			public Button _Button;
		}

		/// <summary>
		/// Persisted under the "main_menu" key by SaveSettings and reloaded in Init; it records the
		/// newest news item seen and the game version whose changelog was last shown.
		/// </summary>
		[DataContract]
		class MenuData
		{
			[DataMember]
			public int lastNewsNumber;
			[DataMember]
			public GameVersion changelogVersion;
		}

		MenuData m_menuData;

		/// <summary>
		/// Windows in the order they were opened; the last entry is the one that the cancel input
		/// closes.
		/// </summary>
		List<Window> m_openWindows = new List<Window>();

		bool m_onCoop;

		CoopMode m_coopMode;

		/// <summary>
		/// Real time of the last game-list request or update; Update asks for a new list once this
		/// is more than 10 seconds old.
		/// </summary>
		double m_lastGameListUpdateTime;
		const float GAME_LIST_UPDATE_INTERVAL = 10f;
		/// <summary>
		/// Set by each ConnectCoop; once 120 seconds of real time have passed since then, Update
		/// switches the coop toggle off.
		/// </summary>
		double m_connectionTime;
		const float MAX_GAME_AWAIT_TIME = 120f;

		class CoopGame
		{
			public PUNServer.IGame game;
			public GameSlot slot;
		};

		/// <summary>
		/// Holds only the games reported by the server, not the save slots or the new-game slot
		/// that share the _CoopGames parent.
		/// </summary>
		List<CoopGame> m_coopGames = new List<CoopGame>();

		AutoScroll m_singleAutoScroll = new AutoScroll();
		AutoScroll m_coopAutoScroll = new AutoScroll();

		GameObject m_currentSelected;
		InputField m_gamepagInputField;

		enum CoopMode
		{
			Online,
			Lan
		}

		bool m_initialized = false;

		public void Init()
		{
			// With no stored data, the changelog version starts at the running version, so the
			// changelog check in Update never opens it on a first run.
			m_menuData = App.LoadCustomData<MenuData>("main_menu");
			if (m_menuData == null) {
				m_menuData = new MenuData();
				m_menuData.changelogVersion = App.gameVersion;
			}

			var inputModule = pellavel.input.Input.CreateInputModule(GameInput.submit, GameInput.cancel, GameInput.move);
			inputModule.transform.SetParent(transform);

			// The news sign shows only while the server's news number is above the last one seen;
			// with no server config, 0 is never above a fresh 0.
			_HasNewsSign.SetActive(GetServerNewsNumber() > m_menuData.lastNewsNumber);

			m_coopMode = _ToggleLan.isOn ? CoopMode.Lan :  CoopMode.Online;

			Localization.LocalizeUI(gameObject);

			var appVersion = "v" + Application.version;
			appVersion += "s";
			_GameVersion.text = appVersion;

			// subscribe
			_Options.onOpen += OnOpenWindow;
			_News.onOpen += OnOpenWindow;
			_ChangelogWindow.onOpen += OnOpenWindow;
			_jalroDex.onOpen += OnOpenWindow;
			_CreateCoopWindow.onOpen += OnOpenWindow;
			_SelectHeroWindow.onOpen += OnOpenWindow;
			_ConnectingWindow.onOpen += OnOpenWindow;
			_EnterPasswordWindow.onOpen += OnOpenWindow;
			_EnterPlayerNameWindow.onOpen += OnOpenWindow;
			_ErrorWindow.onOpen += OnOpenWindow;

			_Options.onClose += OnCloseWindow;
			_News.onClose += OnCloseWindow;
			_ChangelogWindow.onClose += OnCloseWindow;
			_jalroDex.onClose += OnCloseWindow;
			_CreateCoopWindow.onClose += OnCloseWindow;
			_SelectHeroWindow.onClose += OnCloseWindow;
			_ConnectingWindow.onClose += OnCloseWindow;
			_EnterPasswordWindow.onClose += OnCloseWindow;
			_EnterPlayerNameWindow.onClose += OnCloseWindow;
			_ErrorWindow.onClose += OnCloseWindow;

			// close 
			_Options.gameObject.SetActive(false);
			_News.gameObject.SetActive(false);
			_jalroDex.gameObject.SetActive(false);

			_Options.Init();
			_SelectHeroWindow.Init(_GameSlotPrefab);

			m_singleAutoScroll.Init(_SingleGamesScrollRect, 0.2f, 0.75f, true);
			m_coopAutoScroll.Init(_CoopGamesScrollRect, 0.2f, 0.75f, true);

			// Stops at the first index that has no save or no save info, so only saves numbered
			// without a gap from 0 get listed.
			for (int i = 0; CreateSaveSlot(i); i++) ;
			// add new game slot to the end
			{
				var slot = Instantiate(_GameSlotPrefab, _SingleGames);
				slot.Init(Localization.GetUIText("new_game"), delegate()
				{
					// start new game
					PlaySave_Single(-1);
				});
			}
			// Index -1 tells App and PlaySave_Coop that a new game is wanted rather than an
			// existing save.
			_SingleGamesScrollRect.normalizedPosition = Vector2.one;

			{
				var slot = Instantiate(_GameSlotPrefab, _CoopGames);
				slot.Init(Localization.GetUIText("new_game"), delegate()
				{
					// start new game
					PlaySave_Coop(-1);
				});
			}
			_CoopGamesScrollRect.normalizedPosition = Vector2.one;

			BuildNavigationForGameSlots(_SingleGames, _ToggleCoop, true);
			
			App.server.onGameListUpdated += OnCoopGameListUpdated;
			
			// Set only after every subscription and slot exists, since Update touches the windows,
			// the scroll helpers and m_menuData.
			m_initialized = true;

			if (GetForceDisplayNews() && GetServerNewsNumber() > m_menuData.lastNewsNumber)
			{
				_News.gameObject.SetActive(true);
				_News.OpenWindow();
			}
		}

		void OnDestroy()
		{
			App.server.onGameListUpdated -= OnCoopGameListUpdated;
		}

		public void UI_Exit()
		{
			SaveSettings();
			Application.Quit();
		}

		/// <summary>
		/// Leaving coop disconnects, reconnects in offline mode and destroys the slots of server
		/// games. The connecting window opens only if a connection is still live, but its close
		/// call runs in the callback either way.
		/// </summary>
		public void UI_OnCoop(bool on)
		{
			m_onCoop = on;

			if (!on) {
				// switch off
				BuildNavigationForGameSlots(_SingleGames, _ToggleCoop, true);
				_SingleGamesScrollRect.normalizedPosition = Vector2.one;
				if (!App.server.disconnected)
				{
					_ConnectingWindow.OpenWindow();
				}
				App.server.Disconnect(delegate()
				{
					_ConnectingWindow.CloseWindow();
					_NoInternet.gameObject.SetActive(false);

					App.server.Connect(PUNServer.ConnectionType.Offline, null, null);

					m_coopGames.ForEach(g => ObjectHelper.Destroy(g.slot, 0f));
					m_coopGames.Clear();
				});
			} else {
				// switch on
				_CoopGamesScrollRect.normalizedPosition = Vector2.one;
				_ConnectingWindow.OpenWindow();
				App.server.Disconnect(delegate()
				{
					ConnectCoop();
				});
			}
		}

		/// <summary>
		/// Mode 0 selects online and mode 1 selects LAN; any other value keeps the current mode.
		/// When coop is off, the choice is only stored for the next ConnectCoop.
		/// </summary>
		public void UI_OnCoopMode(int mode)
		{
			switch (mode) {
				case 0:
				m_coopMode = CoopMode.Online;
				break;
				case 1:
				m_coopMode = CoopMode.Lan;
				break;
			}

			if (!m_onCoop)
				return;

			if (App.server.disconnected) {
				ConnectCoop();
				return;
			}

			_ConnectingWindow.OpenWindow();
			App.server.Disconnect(delegate()
			{
				ConnectCoop();
			});
		}

		/// <summary>
		/// If Connect refuses at once, the connecting window closes and nothing else runs.
		/// Otherwise the known list is drawn right away, and cancelling the wait disconnects and
		/// clears the server-game slots. The success callback shows the list and asks for fresh
		/// games, and the failure callback shows the no-internet notice.
		/// </summary>
		void ConnectCoop() {
			m_connectionTime = GameTime.realTime;
			if (!App.server.Connect(m_coopMode == CoopMode.Online ? PUNServer.ConnectionType.Cloud : PUNServer.ConnectionType.Lan, delegate()
			{
				_ConnectingWindow.CloseWindow();
				_CoopGames.gameObject.SetActive(true);
				_NoInternet.gameObject.SetActive(false);

				RequestCoopGameList();
			}, delegate()
			{
				_ConnectingWindow.CloseWindow();
				_CoopGames.gameObject.SetActive(false);
				_NoInternet.gameObject.SetActive(true);

			}))
			{
				_ConnectingWindow.CloseWindow();
				return;
			}

			RebuildCoopGameList();

			_ConnectingWindow.onCancel = delegate()
			{
				App.server.Disconnect(delegate()
				{
					_ConnectingWindow.CloseWindow();
					_CoopGames.gameObject.SetActive(false);
					_NoInternet.gameObject.SetActive(true);

					m_coopGames.ForEach(g => ObjectHelper.Destroy(g.slot, 0f));
					m_coopGames.Clear();
				});
			};
			_ConnectingWindow.OpenWindow();
		}

		void PlaySave_Single(int saveIndex)
		{
			SaveSettings();

			App.StartSingle(saveIndex);
		}

		/// <summary>
		/// Opens the create window and arms its callback. If no player name is set yet, the name
		/// prompt runs first and then goes on to the creation. A false result from CreateGame
		/// leaves the connecting window shut, and a failed StartCoop runs the same reset as
		/// cancelling.
		/// </summary>
		void PlaySave_Coop(int saveIndex)
		{
			SaveSettings();

			_CreateCoopWindow.createGame = delegate(string gameName, string password)
			{
				_ConnectingWindow.onCancel = delegate()
				{
					App.ReinitServer();
					_ConnectingWindow.CloseWindow();
					_CreateCoopWindow.CloseWindow();
					UI_OnCoop(true);
				};

				Action createGame = delegate()
				{
					var success = App.server.CreateGame(gameName, password, delegate()
					{
						// Runs the onCancel that was set a few lines above: it rebuilds the
						// server, closes both windows and reconnects coop.
						if (!App.StartCoop(saveIndex)) {
							_ConnectingWindow.onCancel();
						}
					}, delegate()
					{
						_ConnectingWindow.CloseWindow();
						_CreateCoopWindow.CloseWindow();
					});

					if (!success)
						return;

					_ConnectingWindow.OpenWindow();
				};

				if (!string.IsNullOrEmpty(App.server.playerName))
					createGame();
				else
				{
					_CreateCoopWindow.CloseWindow();

					_EnterPlayerNameWindow.SetText(string.Empty);
					_EnterPlayerNameWindow.onSumbit = delegate(string playerName) {
						App.settings.SetPlayerName(playerName);
						App.server.SetPlayerName(playerName);
						SaveSettings();

						createGame();
					};
					_EnterPlayerNameWindow.OpenWindow();
				}
			};
			_CreateCoopWindow.OpenWindow();
		}

		/// <summary>
		/// Works like PlaySave_Coop, but the save comes from the hero picked in SelectHeroWindow,
		/// and a failed StartCoop resets the server and reconnects coop.
		/// </summary>
		void JoinGame(string gameID, string password)
		{
			_SelectHeroWindow.onHeroSelected = delegate(int saveIndex)
			{
				_ConnectingWindow.onCancel = delegate()
				{
					App.ReinitServer();
					_ConnectingWindow.CloseWindow();
					UI_OnCoop(true);
				};

				Action joinGame = delegate()
				{
					var success = App.server.JoinGame(gameID, password, delegate()
					{
						if (!App.StartCoop(saveIndex)) {
							App.ReinitServer();
							_ConnectingWindow.CloseWindow();
							UI_OnCoop(true);
						}
					}, delegate()
					{
						_ConnectingWindow.CloseWindow();
					});
					if (!success)
						return;

					_SelectHeroWindow.CloseWindow();
					_ConnectingWindow.OpenWindow();
				};
				if (!string.IsNullOrEmpty(App.server.playerName))
					joinGame();
				else
				{
					_SelectHeroWindow.CloseWindow();

					_EnterPlayerNameWindow.SetText(string.Empty);
					_EnterPlayerNameWindow.onSumbit = delegate(string playerName) {
						App.settings.SetPlayerName(playerName);
						App.server.SetPlayerName(playerName);
						SaveSettings();

						joinGame();
					};
					_EnterPlayerNameWindow.OpenWindow();
				}
			};

			_SelectHeroWindow.OpenWindow();
		}

		void Update()
		{
			if (!m_initialized)
				return;

			var dt = GameTime.gameDeltaTime;

			if (!_ToggleCoop.isOn)
			{
				m_singleAutoScroll.Update(dt);
			} else
			{
				m_coopAutoScroll.Update(dt);
			}

			// The top window can take the cancel itself by returning true from OnCancel; only
			// otherwise is it closed.
			if (GameInput.cancel.down && m_openWindows.Count > 0) {
				var window = m_openWindows[m_openWindows.Count - 1];

				if (!window.OnCancel()) {
					window.CloseWindow();
				}
			}

			m_openWindows.ForEach(w => w.ManualUpdate(dt));
			if (m_onCoop)
			{
				if (m_connectionTime + MAX_GAME_AWAIT_TIME < GameTime.realTime)
				{
					_ToggleCoop.isOn = false;
				} else
				if (m_lastGameListUpdateTime + GAME_LIST_UPDATE_INTERVAL < GameTime.realTime)
				{
					RequestCoopGameList();
				}
			}

			NavigationBuilder.Update();

			if (m_openWindows.Count == 0) {
				// Opens the changelog only when no window is showing and the stored version is
				// missing or older. The new version is stored in memory only and is written by the
				// next SaveSettings.
				if (m_menuData.changelogVersion == null || m_menuData.changelogVersion < App.gameVersion)
				{
					if (!string.IsNullOrEmpty(App.serverChangelog)) {
						_ChangelogWindow.OpenWindow();
						m_menuData.changelogVersion = App.gameVersion;
					}
				}
			}
		}

		void OnOpenWindow(Window window)
		{
			m_openWindows.Add(window);

			if (window == _News)
			{
				// Opening news counts as reading it, so the sign stays hidden until the server
				// number rises again.
				m_menuData.lastNewsNumber = GetServerNewsNumber();
				_HasNewsSign.SetActive(false);
			}
		}

		void OnCloseWindow(Window window)
		{
			m_openWindows.Remove(window);

			if (window == _Options) {
				SaveSettings();
			}
		}

		/// <summary>
		/// Sends the server the Steam IDs of immediate friends who are online or looking to play,
		/// each as an upper-case hex string; an ID of 255 becomes "FF".
		/// </summary>
		void RequestCoopGameList()
		{
			m_lastGameListUpdateTime = GameTime.realTime;

			var relationFlag = EFriendFlags.k_EFriendFlagImmediate;
			var friendCount = SteamFriends.GetFriendCount(relationFlag);
			var friends = new List<string>(friendCount);
			for (int i = 0; i < friendCount; ++i) {
				var steamId = SteamFriends.GetFriendByIndex(i, relationFlag);
				switch (SteamFriends.GetFriendPersonaState(steamId)) {
					case EPersonaState.k_EPersonaStateOnline:
					case EPersonaState.k_EPersonaStateLookingToPlay:
						friends.Add(steamId.m_SteamID.ToString("X"));
						break;
				}
			}

			App.server.UpdateCurrentGames(friends.ToArray());
		}

		void OnCoopGameListUpdated()
		{
			m_lastGameListUpdateTime = GameTime.realTime;
			RebuildCoopGameList();
		}

		/// <summary>
		/// Detaches every child, adds slots for games not yet known, destroys slots for games the
		/// server no longer lists, then re-parents the old children. New games therefore end up
		/// above older entries: with [save0, new-game] and a new game A, the order becomes [A,
		/// save0, new-game].
		/// </summary>
		void RebuildCoopGameList()
		{
			var gameList = App.server.GetGameList();

			var oldSlotList = new List<Transform>();
			Selectable oldSelected = null;
			// cache old slots
			for (int i = 0; i < _CoopGames.childCount; i++) {
				oldSlotList.Add(_CoopGames.GetChild(i));

				if (NavigationBuilder.selected == GetGameSlotSelectable(i, _CoopGames))
					oldSelected = NavigationBuilder.selected;
			}
			_CoopGames.DetachChildren();

			foreach (var game in gameList) {
				var g = game;
				var found = m_coopGames.FirstOrDefault(c => c.game.gameID == g.gameID);

				if (found != null)
					continue;
				
				var slot = Instantiate(_GameSlotPrefab, _CoopGames);
				slot.gameObject.SetActive(true);

				var prettyName = string.Format("{0}[{1} ({2}/{3})]", g.gameName, g.ownerName, g.playerCount, g.maxPlayerCount);
				if (!g.needPassword) {
					slot.Init(prettyName, delegate()
					{
						JoinGame(g.gameID, string.Empty);
					});	
				} else
				{
					slot.Init(prettyName, delegate()
					{
						_EnterPasswordWindow.onSumbit = delegate(string password) {
							_EnterPasswordWindow.CloseWindow();
							if (App.server.CheckPassword(g.gameID, password)) {
								JoinGame(g.gameID, password);
							} else {
								_ErrorWindow.SetText("invalid_password");
								_ErrorWindow.OpenWindow();

							}
						};
						_EnterPasswordWindow.SetGameName(prettyName);
						_EnterPasswordWindow.OpenWindow();
					});
				}

				var cg = new CoopGame();
				cg.game = g;
				cg.slot = slot;

				m_coopGames.Add(cg);
			}

			// remove closed games
			for (int i = m_coopGames.Count - 1; i >= 0; i--) {
				var g = m_coopGames[i];

				var found = gameList.FirstOrDefault(cg => cg.gameID == g.game.gameID);

				if (found != null)
					continue;

				// If the removed slot held the selection, the selection falls to its upper
				// neighbour, then its lower one, or to nothing.
				if (oldSelected && g.slot.button == oldSelected) {
					if (oldSelected.navigation.selectOnUp) {
						oldSelected = oldSelected.navigation.selectOnUp;
					} else
					if (oldSelected.navigation.selectOnDown) {
						oldSelected = oldSelected.navigation.selectOnDown;
					} else {
						oldSelected = null;
					}
				}

				ObjectHelper.DestroyImmediate(g.slot);

				m_coopGames.RemoveAt(i);
			}

			oldSlotList.ForEach(t => {
				// Skips transforms that Unity reports as destroyed, such as those of slots removed
				// in the loop above.
				if (t)
					t.SetParent(_CoopGames);
			});

			// The first slot is selected only when no window is open and nothing was selected
			// before, so a refresh does not take focus away from the player.
			BuildNavigationForGameSlots(_CoopGames, _ToggleCoop, m_openWindows.Count == 0 && !oldSelected);
		}

		bool CreateSaveSlot(int index)
		{
			if (!App.HasSave(index))
			{
				return false;
			}

			var info = App.GetSaveInfo(index);


			if (info == null) {
				return false;
			}

			// The entry reads as the localized "Lv." text, the hero level and the save time, such
			// as level 5 followed by the time in brackets. If building the culture or the text
			// throws, the time is left out.
			string name;
			try
			{
				var ci = new System.Globalization.CultureInfo(Localization.currentLanguage);
				name = string.Format("{0}{1} [{2}]", Localization.GetUIText("Lv."), info.heroLevel, info.saveTime.ToString("g", ci));
			}
			catch (Exception e)
			{
				LOG.Exception("save name", e);
				name = string.Format("{0}{1}", Localization.GetUIText("Lv."), info.heroLevel);
			}

			// Each save gets one slot in each list, single-player and coop, both using the same
			// label.
			var slot = Instantiate(_GameSlotPrefab, _SingleGames);
			slot.Init(name, delegate()
			{
				// play this save
				PlaySave_Single(index);
			});

			slot = Instantiate(_GameSlotPrefab, _CoopGames);
			slot.Init(name, delegate()
			{
				// play this save
				PlaySave_Coop(index);
			});

			return true;
		}

		int GetServerNewsNumber()
		{
			if (App.serverConfigData != null && App.serverConfigData.news != null)
				return App.serverConfigData.news.newsNumber;

			return 0;
		}

		bool GetForceDisplayNews()
		{
			if (App.serverConfigData != null && App.serverConfigData.news != null)
				return App.serverConfigData.news.autoOpen;

			return false;
		}

		void SaveSettings()
		{
			App.SaveCustomData("main_menu", m_menuData);
			App.UpdateSettings();
			App.SaveSettings();
		}

		/// <summary>
		/// Links each slot up to the one before it and down to the one after it. The last slot
		/// links down to `down`, and `down` links back up to it: with three slots, slot 2 goes down
		/// to `down` and `down` goes up to slot 2. With no children, nothing is linked.
		/// </summary>
		public static void BuildNavigationForGameSlots(Transform slots, Selectable down, bool selectFirst)
		{
			for (int i = 0; i < slots.childCount; i++) {
				var slot = GetGameSlotSelectable(i, slots);

				if (i == 0 && selectFirst) {
					NavigationBuilder.Select(slot.gameObject);
				}

				if (i > 0) {
					NavigationBuilder.SetUp(slot, GetGameSlotSelectable(i - 1, slots));
				}

				if (i + 1 < slots.childCount) {
					NavigationBuilder.SetDown(slot, GetGameSlotSelectable(i + 1, slots));
				} else {
					NavigationBuilder.SetDown(slot, down);
					NavigationBuilder.SetUp(down, slot);
				}
			}
		}

		static Selectable GetGameSlotSelectable(int index, Transform slots)
		{
			// Every child of the list must carry a GameSlot component, or this lookup fails.
			return slots.GetChild(index).GetComponent<GameSlot>().button;
		}
	}
}
