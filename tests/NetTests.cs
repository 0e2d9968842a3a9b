using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellavel;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using rpg.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hero = rpg.gameitem.Hero;

namespace Game.Tests
{
	/// <summary>The game's network path (PUNServer, Coop) on the Photon stand-in; a remote player is played by the test hooks.</summary>
	public class NetTests
	{
		/// <summary>The simulated remote player's actor id: the second player when hosting, the master when joining.</summary>
		const int REMOTE = 2;
		readonly List<KeyValuePair<byte, object>> m_toRemote = new List<KeyValuePair<byte, object>>();
		readonly string m_room = "Camp" + Guid.NewGuid().ToString("N").Substring(0, 6);
		MainMenu m_menu;

		[Fact]
		public void OfflineGame_GameEventGoesThroughPUNServerAndBackToTheGame()
		{
			Start();
			GameFlow.NewGame();
			Assert.True(App.server.offlineMode && PhotonNetwork.inRoom);
			var hero = App.game.currentHero;
			var health = hero.health;
			QHEvents.SendA2A_Heal(hero.instanceID, 10f);
			GameHost.Frames(2);
			Assert.Equal(health + 10, hero.health);
		}

		[Fact]
		public void HostCoop_FromTheCoopSlot_OpensARoomAndTakesInASecondPlayer()
		{
			var menu = Start();
			menu.UI_OnCoop(true);
			GameHost.Frames(3);
			Call(menu, "PlaySave_Coop", -1);
			var create = Get<CreateCoopWindow>(menu, "_CreateCoopWindow");
			Get<InputField>(create, "_GameName").text = "Camp";
			Get<InputField>(create, "_Password").text = "secret";
			create.UI_StartGame();
			GameFlow.WaitForPlay("level_tutorial_v2");
			Assert.True(PhotonNetwork.inRoom && App.server.isMaster && App.isCoop);
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);

			// A second player joins and sends Connect with its hero, as its PUNServer packs it.
			var hero = GameItemManager.CreateGameItem<Hero>("hero_incognito");
			Record(REMOTE);
			PhotonNetwork.SimulateJoin(REMOTE, "Ann");
			GameHost.Frames(1);
			From(REMOTE, Coop.Events.Connect, Serializer.Serialize<Hero>(hero));
			GameHost.Frames(3);
			Assert.Equal(2, App.coop.playerCount);
			Assert.Contains(App.game.heroes, h => h.instanceID == hero.instanceID);
			var load = new ByteStreamBuffer((byte[])Sent(Coop.Events.LoadGame));
			Assert.Equal(hero.instanceID, Serializer.Deserialize<Hero>(load.ReadString()).instanceID);
			Assert.Equal(2, m_toRemote.Count(e => e.Key == (byte)Coop.Events.AddHero));
			Assert.Equal("level_tutorial_v2", new ByteStreamBuffer((byte[])Sent(Coop.Events.LoadLevel)).ReadString());
			Assert.Equal(App.server.photonPlayerID, Sent(Coop.Events.ReadyToPlay));

			// The host walks into the tutorial's exit: the party moves on to the camp once both agree in its exit window. The host
			// plays in the camp: a heal, the pause menu, the exit window; the second player leaves: its hero is gone.
			var log = new System.IO.StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try
			{
				GameHost.Frames(100);	// HUD takes an exit only after 1.5 s of game time
				GameFlow.gameplay.hero.transform.position = GameItemObject.GetByLOID("exit_camp").transform.position;
				GameHost.Frames(5);
				Assert.True(Get<Window>(GameFlow.hud, "_ExitWindow").open);
				GameFlow.hud.ExitLevel_LevelComplete();
				GameHost.Frames(3);
				Assert.Equal("level_tutorial_v2", App.game.currentLocationID);	// the second player has not agreed yet
				From(REMOTE, Coop.Events.AgreeToExit, true);
				var mine = GameFlow.WaitForPlay("level_camp");
				Assert.Equal("level_camp", new ByteStreamBuffer((byte[])Sent(Coop.Events.LoadLevel)).ReadString());
				Assert.NotNull(GameItemObject.GetByLOID(hero.instanceID));
				var health = App.game.currentHero.health;
				QHEvents.SendA2A_Heal(App.game.currentHero.instanceID, 10f);
				GameHost.Frames(2);
				Assert.Equal(health + 10, App.game.currentHero.health);
				Action escape = () => { UnityEngine.Input.SetKey(KeyCode.Escape, true); GameHost.Frames(2); UnityEngine.Input.SetKey(KeyCode.Escape, false); GameHost.Frames(2); };
				escape();
				Assert.True(Get<Window>(GameFlow.hud, "_PauseWindow").open);	// coop does not stop the game
				escape();
				GameHost.Frames(100);	// HUD takes an exit only after 1.5 s of game time
				mine.transform.position = GameItemObject.GetByLOID("exit_map").transform.position;
				GameHost.Frames(5);
				Assert.True(Get<Window>(GameFlow.hud, "_ExitWindow").open);
				PhotonNetwork.SimulateLeave(REMOTE);
				GameHost.Frames(2);
				Assert.Null(GameItemObject.GetByLOID(hero.instanceID));
			}
			finally { Console.SetOut(old); }
			Assert.DoesNotContain("Exception", log.ToString());
		}

		[Fact]
		public void JoinCoop_FromTheRoomList_LoadsTheMastersGameAndLevel()
		{
			var slot = RoomSlot("secret", 1);
			Assert.Matches(@"^" + m_room + @"\[.*\(1/4\)\]$", Get<Text>(slot, "_Text").text);
			Assert.DoesNotContain("secret", PhotonNetwork.GetRoomList().SelectMany(r => r.CustomProperties.Values));
			slot.UI_OnButton();
			var password = Get<EnterPasswordWindow>(m_menu, "_EnterPasswordWindow");
			Get<InputField>(password, "_Password").text = "secret";
			password.UI_Submit();
			var hero = JoinAsNewHero();
			Assert.Equal(2, App.coop.playerCount);
			Assert.Equal(2, App.game.heroes.Count);
			Assert.Equal(hero.instanceID, App.game.currentHero.instanceID);
			Assert.Equal("level_tutorial_v2", App.game.currentLocationID);
		}

		[Fact]
		public void CoopSession_SyncsHeroHealth_AndTheMasterLeavingEndsTheGame()
		{
			RoomSlot(null, 1).UI_OnButton();
			JoinAsNewHero();
			var hud = GameFlow.hud;

			// The master's health comes in; the client's own heal goes out (Coop.SendChangedHeroParams).
			From(REMOTE, Coop.Events.PlayerParams, Bytes(b => { b.WriteInt(REMOTE); b.WriteString("h"); b.WriteInt(55); }));
			var hero = App.game.currentHero;
			QHEvents.SendA2A_Heal(hero.instanceID, 10f);
			GameHost.Frames(3);
			Assert.Equal(55, App.coop.players.Single(p => p.playerID == REMOTE).health);
			var sent = new ByteStreamBuffer((byte[])Sent(Coop.Events.PlayerParams));
			Assert.Equal(App.coop.playerID, sent.ReadInt());
			Assert.Equal("h", sent.ReadString());
			Assert.Equal(hero.uiHealth, sent.ReadObject());

			// A hit as strong as the master's hero's health leaves it 1 here: only its owner decides its death.
			var master = App.game.heroes.Single(h => h != hero);
			var target = (rpg.location.ITarget)App.game.location.GetObject(master.instanceID).behavior;
			master.SetHealth(target.CalculateReceivedDamage(50f, DamageType.Attack));
			QHEvents.SendA2A_Hit("wolf", new QHEvents.HitParams { target = master.instanceID, damage = 50f, damageType = DamageType.Attack });
			GameHost.Frames(2);
			Assert.True(master.alive);

			// The master leaves: HUD shows the disconnected window and saves the client's hero; OK leads to the main menu.
			PhotonNetwork.SimulateLeave(REMOTE);
			GameHost.Frames(2);
			Assert.False(App.server.inGame);
			Assert.True(Get<Window>(hud, "_DisconnectedWindow").open);
			Assert.Equal(hero.health, App.LoadHeroFromSave(0).health);
			hud.UI_DisconnectedOk();
			GameFlow.RunUntil(() => GameFlow.state == "MainMenu" && !App.isCoop, "the main menu");
		}

		[Fact]
		public void CoopErrors_WrongPasswordIsRefused_AFullRoomFails_AnEmptyPlayerNameIsAskedFor()
		{
			var slot = RoomSlot("secret", 4);
			Assert.EndsWith("(4/4)]", Get<Text>(slot, "_Text").text);
			var menu = m_menu;
			var password = Get<EnterPasswordWindow>(menu, "_EnterPasswordWindow");
			var selectHero = Get<SelectHeroWindow>(menu, "_SelectHeroWindow");
			slot.UI_OnButton();
			Get<InputField>(password, "_Password").text = "Secret";
			password.UI_Submit();
			Assert.True(Get<Window>(menu, "_ErrorWindow").open);
			Assert.False(selectHero.open);

			// The right password, but the four seats are taken: the join fails on the server.
			slot.UI_OnButton();
			Get<InputField>(password, "_Password").text = "secret";
			password.UI_Submit();
			Assert.True(selectHero.open);
			HeroSlots(selectHero).Last().UI_OnButton();
			GameHost.Frames(2);
			Assert.False(PhotonNetwork.inRoom || App.isCoop || Get<Window>(menu, "_ConnectingWindow").open);

			// A Steam user without a persona name.
			App.server.SetPlayerName("");
			Call(menu, "PlaySave_Coop", -1);
			var create = Get<CreateCoopWindow>(menu, "_CreateCoopWindow");
			Get<InputField>(create, "_GameName").text = "Den";
			create.UI_StartGame();
			var enterName = Get<EnterTextWindow>(menu, "_EnterPlayerNameWindow");
			Assert.True(enterName.open && !create.open);
			GameHost.Frames(2);
			Assert.False(PhotonNetwork.inRoom);
			Get<InputField>(enterName, "_InputField").text = "Bob";
			enterName.UI_Submit();
			GameHost.Frames(2);
			Assert.True(PhotonNetwork.inRoom && App.isCoop);
			Assert.Equal("Bob", App.settings.playerName);
		}

		/// <summary>
		/// The coop list showing the room of a simulated master (actor 2) and others: the game's own CreateGame writes the
		/// room, the simulated players join it and the local player leaves it to them by switching the coop mode.
		/// </summary>
		GameSlot RoomSlot(string password, int others)
		{
			var menu = m_menu = Start();
			menu.UI_OnCoop(true);
			GameHost.Frames(3);
			App.server.CreateGame(m_room, password);
			GameHost.Frames(1);
			for(var id = REMOTE; id < REMOTE + others; id++)
				PhotonNetwork.SimulateJoin(id, "P" + id);
			GameHost.Frames(1);
			menu.UI_OnCoopMode(0);
			GameHost.Frames(4);
			// Rooms of earlier tests stay on the stand-in's server while simulated players are in them.
			return Get<IList>(menu, "m_coopGames").Cast<object>().Where(g => Get<PUNServer.IGame>(g, "game").gameName == m_room).Select(g => Get<GameSlot>(g, "slot")).Single();
		}

		/// <summary>Picks "new hero" in the open SelectHeroWindow, joins and plays the master's replies; returns the hero the client sent.</summary>
		Hero JoinAsNewHero()
		{
			Record(REMOTE);
			HeroSlots(Get<SelectHeroWindow>(m_menu, "_SelectHeroWindow")).Last().UI_OnButton();
			GameHost.Frames(3);
			Assert.True(PhotonNetwork.inRoom && App.isCoop && !App.server.isMaster);
			var hero = Serializer.Deserialize<Hero>((string)Sent(Coop.Events.Connect));

			// The master's replies, in Coop's order and layout: LoadGame, AddHero (its hero, the client's), LoadLevel, ReadyToPlay.
			var masterHero = GameItemManager.CreateGameItem<Hero>("hero_incognito");
			Func<Hero, int, int, byte[]> addHero = (h, id, coopID) => Bytes(b => { b.WriteString(Serializer.Serialize<Hero>(h)); b.WriteInt(id); b.WriteInt(coopID); b.WriteTransformation(new Transformation()); });
			From(REMOTE, Coop.Events.LoadGame, Bytes(b => { b.WriteString(Serializer.Serialize<Hero>(hero)); b.WriteString(Serializer.Serialize<rpg.game.Game>(new rpg.game.Game())); }),
				Coop.Events.AddHero, addHero(masterHero, REMOTE, 0), Coop.Events.AddHero, addHero(hero, App.server.photonPlayerID, 1),
				Coop.Events.LoadLevel, Bytes(b => { b.WriteString("level_tutorial_v2"); b.WriteString(null); b.WriteString(null); }),
				Coop.Events.ReadyToPlay, REMOTE);
			GameFlow.WaitForPlay("level_tutorial_v2");
			return hero;
		}

		/// <summary>The main menu as GameFlow starts it, with the Photon stand-in (whose statics outlive a test) disconnected first.</summary>
		static MainMenu Start()
		{
			GameHost.Reset();
			PhotonNetwork.onSimulatedEvent = null;
			PhotonNetwork.OnEventCall = null;
			PhotonNetwork.Disconnect();
			GameHost.Frames(1);
			return GameFlow.StartToMainMenu();
		}

		/// <summary>Keeps what the game sends to the simulated player, unpacked as its PUNServer packs it.</summary>
		void Record(int actor)
		{
			PhotonNetwork.onSimulatedEvent = (to, code, content) =>
			{
				if(to != actor)
					return;
				var bytes = (byte[])content;
				if(code == (byte)PUNServer.Events.EventArray_Compressed)
				{
					var buf = new byte[1 << 20];
					int n;
					Assert.True(Zip.DecompressInplace(bytes, buf, out n));
					bytes = buf.Take(n).ToArray();
				}
				for(var s = new ByteStreamBuffer(bytes); !s.end; )
				{
					var c = s.ReadByte();
					if(c >= (byte)PUNServer.Events.GameEvent)
					{
						s.ReadByte();
						s.ReadString();
					}
					m_toRemote.Add(new KeyValuePair<byte, object>(c, c == (byte)PUNServer.Events.GameEvent_Complex ? QHEvents.DeserializeParameter(s) : s.ReadObject()));
				}
			};
		}

		object Sent(Coop.Events e)
		{
			return m_toRemote.Last(x => x.Key == (byte)e).Value;
		}

		/// <summary>Events from a simulated player, packed as its PUNServer packs coop events: one EventArray of (code, content).</summary>
		static void From(int actor, params object[] codeAndContent)
		{
			var b = new ByteStreamBuffer(1 << 20);
			for(var i = 0; i < codeAndContent.Length; i += 2)
			{
				b.WriteByte((byte)(Coop.Events)codeAndContent[i]);
				b.WriteObject(codeAndContent[i + 1]);
			}
			PhotonNetwork.SimulateEvent((byte)PUNServer.Events.EventArray, b.CloneData(), actor);
		}

		static byte[] Bytes(Action<ByteStreamBuffer> write)
		{
			var b = new ByteStreamBuffer(1 << 20);
			write(b);
			return b.CloneData();
		}

		static IEnumerable<GameSlot> HeroSlots(SelectHeroWindow window)
		{
			return Get<RectTransform>(window, "_HeroList").GetComponentsInChildren<GameSlot>();
		}

		static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
		}

		static T Get<T>(object o, string name)
		{
			for(var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if(f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}
	}
}
