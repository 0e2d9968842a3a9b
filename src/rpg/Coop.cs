/*
 * Runs a co-op session over Photon with one master client and up to GlobalParams.MAX_PLAYERS
 * members in all. The master answers Connect requests by assigning a coop slot. It then sends the
 * joiner the hero and game data, every hero, the current level and the view IDs it allocated.
 * Non-master clients apply those events to load the game and level and to register players. Both
 * roles poll queued server events through ManualUpdate, build outgoing payloads in one shared
 * ByteStreamBuffer, and map location object IDs to Photon view IDs so transforms and animator
 * states stay in sync. Init must run before anything else, ClearLocationData resets per-location
 * state between levels, and OnLocationLoaded marks the local player ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ExitGames.Client.Photon;

using rpg.game;
using rpg.gameitem;
using pellavel;
using rpg.gameobject;
using rpg.location;
using Hero = rpg.gameitem.Hero;

namespace rpg
{
public class Coop : IDisposable
{
	/// <summary>
	/// Clears per-location readiness and exit agreement, so flags from the previous location never
	/// carry over when ClearLocationData applies this to every player.
	/// </summary>
	static Action<KeyValuePair<int, Player>> s_resetPlayerFlags = (KeyValuePair<int, Player> kv) => {
		kv.Value.ready = false; 
		kv.Value.agreedToExit = false;
	};
	/// <summary>
	/// Read-only view of a session member for other code; health and item amounts come from the
	/// replicated parameter dictionary, not from the hero instance.
	/// </summary>
	public interface IPlayer
	{
		rpg.gameitem.Hero	hero { get; }
		string				name { get; }
		int					playerID { get; }
		int					coopID { get; }
		bool				ready { get; }
		bool 				agreedToExit { get; }

		int health { get; }

		int GetItemAmount(string itemID);
	}
	/// <summary>
	/// Secret totals for the current location; non-master clients fill them from Secrets events
	/// sent by the master.
	/// </summary>
	public interface ILocationData
	{
		int secretCount { get; }
		int secretsFound { get; }
	}
	public class LocationData : ILocationData
	{
		#region ILocationData implementation
		public int secretCount { get; set; }
		public int secretsFound { get; set; }
		#endregion
	}
	/// <summary>
	/// Health and backpack item amounts live together in m_params, keyed by HEALTH_PARAM or by item
	/// instance ID; a missing key reads as 0.
	/// </summary>
	private class Player : IPlayer
	{
		/// <summary>
		/// Key under which health is stored in m_params and written into PlayerParams payloads;
		/// item IDs share the same dictionary.
		/// </summary>
		public const string HEALTH_PARAM = "h";
		/// <summary>
		/// Public because SendChangedHeroParams enumerates and prunes it, and ProcessEvent writes
		/// received values straight into it.
		/// </summary>
		public Dictionary<string, int> m_params = new Dictionary<string, int>();

		/// <summary>
		/// Snapshots hero.uiHealth as the starting health, so SendChangedHeroParams only broadcasts
		/// once the hero's health later differs.
		/// </summary>
		public Player(PhotonPlayer photonPlayer, Hero hero, int coopID)
		{
			this.photonPlayer = photonPlayer;
			this.hero = hero;
			this.coopID = coopID;
			SetHealth(hero.uiHealth);
		}
		public PhotonPlayer	photonPlayer { get; private set; }
		public Hero			hero { get; private set; }
		public string		name { get { return photonPlayer.NickName; } }
		public int			playerID { get { return photonPlayer.ID; } }
		public int			coopID { get; private set; }
		public bool			ready { get; set; }
		public bool			agreedToExit { get; set; }
		public int			health { get { return GetParam(HEALTH_PARAM); } }

		/// <summary>
		/// Used after a non-master loads the master's game, because the hero instance it started
		/// with is replaced by App.game.currentHero.
		/// </summary>
		public void ResetHero(Hero hero)
		{
			this.hero = hero;
			SetHealth(hero.uiHealth);
		}
		public void ResetCoopID(int newCoopID)
		{
			coopID = newCoopID;
		}
		public int GetItemAmount(string itemID)
		{
			return GetParam(itemID);
		}
		public void SetItemAmount(string itemID, int amount)
		{
			if (string.IsNullOrEmpty(itemID))
				return;
			m_params[itemID] = amount;
		}
		public void SetHealth(int h)
		{
			m_params[HEALTH_PARAM] = h;
		}
		/// <summary>
		/// A null or empty name returns 0, and TryGetValue leaves value at 0 when the key is
		/// absent, so unknown items count as an amount of zero.
		/// </summary>
		private int GetParam(string name)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			int value;
			m_params.TryGetValue(name, out value);
			return value;
		}
	}
	/// <summary>
	/// Byte codes sent on the wire; every client must agree on them. Codes not handled by a
	/// role-specific switch fall through to ProcessEvent.
	/// </summary>
	public enum Events : byte
	{
		Connect				= 0,
		LoadGame			= 1,
		SetGameVariables	= 2,
		LoadLevel			= 3,
		AddHero				= 4,
		SetNetViewIDs		= 5,
		ReadyToPlay			= 6,
		Secrets				= 7,
		AgreeToExit			= 8,
		PlayerParams		= 9,
		Map_GetHeroPos		= 10,
		Map_SetHeroPos		= 11,
		Map_OpenTreasure	= 12,
		AnimatorState		= 13,

		GameEvent		= 250,
	}
	/// <summary>
	/// While LevelLoading, UpdateNonMaster leaves the whole event queue untouched until the
	/// location has loaded.
	/// </summary>
	private enum State
	{
		None,
		LevelLoading,
		OnLevel,
	}
	private PUNServer m_server;
	public int	playerCount { get { return m_players.Count; } }
	/// <summary>
	/// Builds a new array on every call.
	/// </summary>
	public IPlayer[] players { get { return m_players.Values.ToArray(); } }
	public IPlayer	player { get { return playerInt; } }
	/// <summary>
	/// True once the master client's player entry is marked ready, either locally in
	/// OnLocationLoaded or through a ReadyToPlay event.
	/// </summary>
	public bool	levelReady
	{ get {
			var p = GetPlayerInt(PhotonNetwork.masterClient.ID); return p != null && p.ready;
	} }
	public int		playerID { get { return m_server.photonPlayerID; } }
	public ILocationData locationData { get { return m_locationData; } }

	private bool				onGame { get { return App.game != null; } }
	private Player				playerInt { get; set; }
	private bool				isMaster { get; set; }
	/// <summary>
	/// -1 means no local hero view; OnNewAnimatorState compares against it so that, among heroes,
	/// only the local one's animator changes are broadcast.
	/// </summary>
	private int					m_currentHeroViewID = -1;
	/// <summary>
	/// Set while ProcessEvent applies a remote animator state, so OnNewAnimatorState does not echo
	/// that state back to the network.
	/// </summary>
	private bool				m_animatorStateSelfCall = false;
	private State				m_state;
	/// <summary>
	/// Game variables as last serialized by OnLoadLevel; an unchanged string skips the
	/// SetGameVariables send.
	/// </summary>
	private string 				m_lastSentGameVariables;
	private LocationData		m_locationData;


	public event Action<IPlayer>	onPlayerReady;
	public event Action<PUNServer.Event> onMapEvent;
	/// <summary>
	/// Keyed by Photon player ID.
	/// </summary>
	private Dictionary<int, Player>	m_players						= new Dictionary<int, Player>();
	/// <summary>
	/// Keyed by hero instance ID; AgreeToExit looks up the local player through it.
	/// </summary>
	private Dictionary<string, Player>	m_heroToPlayer				= new Dictionary<string, Player>();
	/// <summary>
	/// Non-master objects whose UpdatePosition is called every frame in UpdateNonMaster.
	/// </summary>
	private readonly List<GameItemObject> m_transformUpdateObjects	= new List<GameItemObject>(100);
	/// <summary>
	/// Master's view IDs by location object ID; the full set goes to each joiner.
	/// </summary>
	private readonly Dictionary<string, int> m_ownedViewIDs			= new Dictionary<string, int>(100);
	/// <summary>
	/// Allocations not yet broadcast; UpdateMaster flushes it to all others after its event loop.
	/// </summary>
	private readonly Dictionary<string, int> m_newOwnedViewIDs		= new Dictionary<string, int>(100);
	/// <summary>
	/// On non-masters, view IDs received from the master, looked up when objects are initialized.
	/// </summary>
	private readonly Dictionary<string, int> m_serverViewIDs		= new Dictionary<string, int>(500);
	/// <summary>
	/// Together with m_animator2ID, maps view IDs and animators both ways for outgoing and incoming
	/// AnimatorState events.
	/// </summary>
	private readonly Dictionary<int, Animator> m_id2Animator		= new Dictionary<int, Animator>(100);
	private readonly List<int> m_heroesViewIDs						= new List<int>(4);
	private readonly Dictionary<Animator, int> m_animator2ID		= new Dictionary<Animator, int>(100);
	/// <summary>
	/// View IDs released by DeinitGameItemObject, unallocated at the end of UpdateMaster.
	/// </summary>
	private readonly List<int> m_freedViewID						= new List<int>();
	/// <summary>
	/// Dialog events recorded on the master since the last DialogEnd, replayed to a player who
	/// joins mid-level.
	/// </summary>
	private readonly List<rpg.game.IEvent> m_dialogEvents			= new List<rpg.game.IEvent>(100);

	/// <summary>
	/// One buffer serves every send: each sender calls Reset before writing and passes CloneData()
	/// to the server.
	/// </summary>
	private readonly ByteStreamBuffer m_streamBuffer = new ByteStreamBuffer(1024 * 1024);

	/// <summary>
	/// Ignores heroID and always returns the localized hero name.
	/// </summary>
	public string GetPlayerName(string heroID)
	{
		return Localization.heroName;
	}
	/// <summary>
	/// Registers the local player under its own Photon ID with coopID 0. A non-master then asks the
	/// master to join by sending its serialized hero, while the master subscribes to disconnects;
	/// Dispose undoes both subscriptions.
	/// </summary>
	public void	Init(PUNServer server, Hero hero)
	{
		m_server = server;
		isMaster = m_server.isMaster;
		var p = new Player(m_server.photonPlayer, hero, 0);
		playerInt = p;
		m_players[m_server.photonPlayerID] = p;
		m_heroToPlayer[hero.instanceID] = p;
		AnimatorState.onNewState += OnNewAnimatorState;

		if (!isMaster)
		{
			SendConnect(hero);
		}
		else
		{
			m_server.onPlayerDisconnected += OnPlayerDisconnected;
		}
	}
	public void	Dispose()
	{
		AnimatorState.onNewState -= OnNewAnimatorState;
		m_server.onPlayerDisconnected -= OnPlayerDisconnected;
	}
	/// <summary>
	/// Master only. With other players present, game variables are sent first, and only when they
	/// changed, then LoadLevel with the saved location state. The serialized string is recorded
	/// even in a solo session.
	/// </summary>
	public void	OnLoadLevel(string locationID, string enterID)
	{
		if (!isMaster)
			return;
		m_state = State.LevelLoading;
		var gameData = Serializer.Serialize<GameVariables>(App.game.gameVariables);
		if (m_players.Count > 1)
		{
			if (m_lastSentGameVariables != gameData)
				SendSetGameVariables(gameData);
			SendLoadLevel(locationID, enterID, false);
		}
		m_lastSentGameVariables = gameData;
	}
	/// <summary>
	/// Called between locations; besides the per-location maps it drops all onMapEvent subscribers
	/// and the location data, and resets ready and exit flags on every player.
	/// </summary>
	public void ClearLocationData()
	{
		m_transformUpdateObjects.Clear();
		m_ownedViewIDs.Clear();
		m_newOwnedViewIDs.Clear();
		m_serverViewIDs.Clear();
		m_id2Animator.Clear();
		m_animator2ID.Clear();
		m_dialogEvents.Clear();
		m_animatorStateSelfCall = false;
		onMapEvent = null;
		m_locationData = null;

		m_players.ForEach(s_resetPlayerFlags);
	}
	/// <summary>
	/// Marks the local player ready, broadcasts ReadyToPlay and creates fresh location data for
	/// secrets.
	/// </summary>
	public void OnLocationLoaded()
	{
		m_state = State.OnLevel;
		playerInt.ready = true;
		SendReadyToPlay(playerID);
		m_locationData = new LocationData();

		if (!isMaster)
			return;
		// Master only, outside the world map and with company: each remote hero is placed at a
		// free spot near the current hero, the move is announced, and the secret totals are sent.
		if (!App.game.currentLocationMap && playerCount > 1)
		{
			foreach (var kv in m_players)
			{
				if (kv.Key == playerID)
					continue;
				var tr = FindAddHeroPoint();
				App.game.GetCurrentLocation().SetObjectState_Transform(kv.Value.hero.instanceID, tr);
				QHEvents.SendM2A_Transform(kv.Value.hero.instanceID, tr);
			}
			SendSecrets();
		}
	}
	/// <summary>
	/// Must run once per frame; the role chosen in Init decides which update runs.
	/// </summary>
	public void ManualUpdate()
	{
		if (isMaster)
			UpdateMaster();
		else
			UpdateNonMaster();
	}
	public IPlayer	GetPlayer(string heroID)
	{
		return GetPlayerInt(heroID);
	}
	/// <summary>
	/// Broadcasts to all receivers and also sets the local flag directly through the current hero's
	/// ID.
	/// </summary>
	public void AgreeToExit(bool agree)
	{
		SendAgreeToExit(agree);
		m_heroToPlayer[App.game.currentHeroID].agreedToExit = agree;
	}
	/// <summary>
	/// Each event is peeked, handled, then popped by the loop's increment, so continue still
	/// discards it. A return leaves it queued for the next frame. After the loop, new view IDs are
	/// flushed and freed IDs unallocated.
	/// </summary>
	private void	UpdateMaster()
	{
		for (PUNServer.Event e; (e = App.server.PeekEvent()) != null; m_server.PopEvent())
		{
			switch ((Events)e.eventCode)
			{
				case Events.Connect:
				{
					// Without a running game the Connect stays queued and nothing later in the
					// queue is processed this frame.
					if (!onGame) // prevent flood server
						return;
					// A full session drops the request without a reply.
					if (m_players.Count >= GlobalParams.MAX_PLAYERS)
						continue;
					var hero = Serializer.Deserialize<Hero>((string)e.obj);
					if (!hero)
						continue;
					// Picks the lowest coop slot from 1 to MAX_PLAYERS-1 not held by any player;
					// slot 0 is the master's from Init. For example, with MAX_PLAYERS 4 and slots
					// 1 and 2 taken, coopID becomes 3. If every slot is taken, it stays 0 and the
					// request is dropped.
					var coopID = 0;
					for (var i=1; i<GlobalParams.MAX_PLAYERS; ++i)
					{
						if (m_players.Any((KeyValuePair<int, Player> kv) => kv.Value.coopID == i))
							continue;
						coopID = i;
						break;
					}
					if (coopID == 0)
						continue;
					var p = new Player(PhotonPlayer.Find(e.senderID), hero, coopID);
					m_players[e.senderID] = p;
					m_heroToPlayer[hero.instanceID] = p;
					var curGame = App.game;
					// LoadGame payload is the joiner's hero string followed by the whole game
					// string; UpdateNonMaster reads them in that order.
					m_streamBuffer.Reset();
					m_streamBuffer.WriteString(Serializer.Serialize<Hero>(hero));
					m_streamBuffer.WriteString(Serializer.Serialize<Game>(curGame));
					SendLoadGame(e.senderID, m_streamBuffer.CloneData());

					var tr = FindAddHeroPoint();
					// More than two entries means earlier joiners exist; they alone get the new
					// hero, sender ID, coop slot and spawn point, excluding the joiner and the
					// master.
					if (m_players.Count > 2)
					{
						// Send add hero to other players
						var pIDs = m_players.Keys.Where((int id) => id != e.senderID && id != playerID).ToArray();
						m_streamBuffer.Reset();
						m_streamBuffer.WriteString(Serializer.Serialize<Hero>(hero));
						m_streamBuffer.WriteInt(e.senderID);
						m_streamBuffer.WriteInt(coopID);
						m_streamBuffer.WriteTransformation(tr);
						SendAddHero(m_streamBuffer.CloneData(), pIDs);
					}

					App.game.AddHero(hero, tr);

					// Send existing heroes data to new player
					foreach (var kv in m_players)
					{
						var pd = kv.Value;
						var pos = App.game.onLocation ? (App.game.location.GetObject(pd.hero.instanceID).transform.asTransformation) : new Transformation();
						m_streamBuffer.Reset();
						m_streamBuffer.WriteString(Serializer.Serialize<Hero>(pd.hero));
						m_streamBuffer.WriteInt(kv.Key);
						m_streamBuffer.WriteInt(pd.coopID);
						m_streamBuffer.WriteTransformation(pos);
						SendAddHero(m_streamBuffer.CloneData(), new int[]{e.senderID});
					}
					
					// For a mid-level join, the joiner gets LoadLevel with the live location
					// state.
					if ((m_state == State.OnLevel || m_state == State.LevelLoading))
					{
						SendLoadLevel(curGame.currentLocationID, curGame.currentEnterID, true, e.senderID);
						// Outside the world map, it also gets every hero's position, the ready
						// flags of ready players, the recorded dialog, and secrets once the level
						// is fully loaded.
						if (!App.game.currentLocationMap)
						{
							foreach (var hero2 in App.game.heroes)
							{
								var lo = App.game.location.GetObject(hero2.instanceID);
								m_server.SendGameEvent(null, QHEventType.A2M_GameItemAdded, new QHEvents.GameItemAddedParams { hero = true, loid = hero2.instanceID, position = lo.transform.position }, e.senderID);
							}

							foreach (var kv in m_players)
							{
								if (kv.Key == e.senderID || !kv.Value.ready)
									continue;
								SendReadyToPlay(kv.Key, e.senderID);
							}
							foreach (var de in m_dialogEvents)
								m_server.SendGameEvent(de.receiver, de.eventType, de.data, e.senderID);
							if (m_state == State.OnLevel)
								SendSecrets(e.senderID);
						}
					}
					// Last, the joiner gets every view ID the master owns.
					SendSetNetViewIDs(m_ownedViewIDs, e.senderID);
				}
				break;

				default:
					ProcessEvent(e);
				break;
			}
		}
		if (m_newOwnedViewIDs.Count != 0)
		{
			SendSetNetViewIDs(m_newOwnedViewIDs);
			m_newOwnedViewIDs.Clear();
		}
		m_freedViewID.ForEach((int viewID) => PhotonNetwork.UnAllocateViewID(viewID));
		m_freedViewID.Clear();
	}
	/// <summary>
	/// Positions are updated even while a level loads; events wait until loading ends. Each event
	/// is handled inside try, so a failing event is logged and the loop goes on.
	/// </summary>
	private void	UpdateNonMaster()
	{
		foreach (var c in m_transformUpdateObjects)
		{
			if (c)
				c.UpdatePosition();
		}
		if (m_state == State.LevelLoading)
			return;
		for (PUNServer.Event e; (e = App.server.PeekEvent()) != null; m_server.PopEvent())
		{
			try
			{
				switch ((Events)e.eventCode)
				{
						// Pops explicitly and returns, so the increment never runs; remaining
						// events wait for the next frame after the game reloads. Strings after
						// hero and game are passed on as extra data.
						case Events.LoadGame:
						{
							m_server.PopEvent();
							var data = new ByteStreamBuffer(e.bytes);
							var initHero = data.ReadString();
							var gameData = data.ReadString();
							var serData = new List<string>();
							while (!data.end)
								serData.Add(data.ReadString());
							App.Coop_LoadGame(initHero, gameData, serData.ToArray());
							playerInt.ResetHero(App.game.currentHero);
							return;
						}
						case Events.SetGameVariables:
						{
							if (onGame)
							{
								App.game.SetGameVariables(Serializer.Deserialize<GameVariables>(e.obj as string));
							}
						}
						break;
						// Also pops itself before returning. World-map state goes into custom save
						// data instead of the level load; if the load fails, the state drops back
						// to None.
						case Events.LoadLevel:
						{
							m_server.PopEvent();
							if (!onGame)
								return;
							var data = new ByteStreamBuffer(e.bytes);
							string locationID = data.ReadString(), enterID = data.ReadString(), locationState = data.ReadString();
							if (locationID == "level_map")
							{
								App.CurrentSave_SaveCustomData("world_map", locationState);
								locationState = null;
							}
							m_state = State.LevelLoading;
							if (!App.Coop_LoadLevel(locationID, enterID, locationState))
							{
								m_state = State.None;
								break;
							}
							return;
						}
						// Forwarded as Coop_SetViewIDs so OnLocalServerEvent, subscribed in
						// InitEvents, applies the view IDs.
						case Events.SetNetViewIDs:
						{
							GameEvents.SendEvent((string)null, QHEventType.Coop_SetViewIDs, e);
						}
						break;
						// Reads in the master's write order: hero, Photon ID, coop slot,
						// transformation. A known hero only gets its new slot; an unknown one
						// becomes a new player, and every hero but the current one is added to the
						// game.
						case Events.AddHero:
						{
							if (!onGame)
								break;
							var data = new ByteStreamBuffer(e.bytes);
							var hero = Serializer.Deserialize<Hero>(data.ReadString());
							var pID = data.ReadInt();
							var coopID = data.ReadInt();
							var tr = data.ReadTransformation();
							var pd = GetPlayerInt(hero.instanceID);
							if (pd != null) // existing player
							{
								pd.ResetCoopID(coopID);
							}
							else
							{
								var p = new Player(PhotonPlayer.Find(pID), hero, coopID);
								m_players[pID] = p;
								m_heroToPlayer[hero.instanceID] = p;
							}
							if (hero != App.game.currentHero)
							{
								App.game.AddHero(hero, tr);
							}
						}
						break;
						// Ignored until OnLocationLoaded creates location data; the payload is the
						// secret count followed by the number found.
						case Events.Secrets:
						{
							if (m_locationData != null)
							{
								var secrs = (int[])e.obj;
								m_locationData.secretCount = secrs[0];
								m_locationData.secretsFound = secrs[1];
							}
						}
						break;
						default:
							ProcessEvent(e);
						break;
				}
			}
			catch (Exception exc)
			{
				LOG.ExceptionF(exc, "Coop.UpdateNonMaster: event={0}", (Events)e.eventCode);
			}
		}
	}
	/// <summary>
	/// Adds transform sync to any object under a string ID. The master allocates a view ID and
	/// queues it for broadcast; a non-master succeeds only if the master has already sent an ID for
	/// that object. An object that already has a PhotonView is refused.
	/// </summary>
	public bool AddNetView_Transform(string id, GameObject go, float speed)
	{
		if (string.IsNullOrEmpty(id) || !go)
			return false;
		if (go.GetComponent<PhotonView>())
		{
			LOG.ErrorF("NetView already has been added to GameObject {0}", go.name);
			return false;
		}
		int viewID;
		if (isMaster)
		{
			viewID = PhotonNetwork.AllocateViewID();
			m_ownedViewIDs[id] = viewID;
			m_newOwnedViewIDs[id] = viewID;
		}
		else
		{
			if (!m_serverViewIDs.TryGetValue(id, out viewID))
				return false;
		}
		var nv = go.AddComponent<PhotonView>();
		nv.viewID = viewID;
		nv.synchronization = ViewSynchronization.UnreliableOnChange;
		if (nv.ObservedComponents == null)
			nv.ObservedComponents = new List<Component>();
		var tv = go.AddComponent<PhotonTransformView>();
		tv.m_PositionModel.SynchronizeEnabled = true;
		tv.m_PositionModel.InterpolateOption = PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed;
		tv.m_RotationModel.SynchronizeEnabled = true;
		tv.m_RotationModel.InterpolateOption = PhotonTransformViewRotationModel.InterpolateOptions.RotateTowards;
		tv.m_RotationModel.InterpolateRotateTowardsSpeed = 1800f;
		nv.ObservedComponents.Add(tv);
		return true;
	}
	/// <summary>
	/// The master passes -1 so the private overload allocates an ID. A non-master without a
	/// received ID returns; OnLocalServerEvent initializes the object once its ID arrives.
	/// </summary>
	public void InitGameItemObject(GameItemObject gio)
	{
		if (!gio || string.IsNullOrEmpty(gio.loid) || gio.locationObject == null)
			return;
		if (isMaster)
		{
			InitGameItemObject(gio, -1);
		}
		else
		{
			int viewID;
			if (!m_serverViewIDs.TryGetValue(gio.loid, out viewID))
				return;
			InitGameItemObject(gio, viewID);
		}
	}
	/// <summary>
	/// Components depend on behavior type: enemies get lerped transform plus animator mapping;
	/// movable objects get estimated-speed transform with takeover ownership; heroes get estimated
	/// speed capped at the hero's max speed with requested ownership. Any other type returns
	/// without a view.
	/// </summary>
	private void InitGameItemObject(GameItemObject gio, int viewID)
	{
		if (gio.GetComponent<PhotonView>())
		{
			LOG.ErrorF("NetView already has been added to GameItemObject {0}", gio.itemID);
			return;
		}
		var addPhotonTransform = false;
		var synchronizeRotation = true;
		var addPhotonRigidBody = false;
		var addPhotonAnimator = false;
		var synchronization = ViewSynchronization.UnreliableOnChange;
		var ownershipTransfer = OwnershipOption.Fixed;
		var interpolateOption = PhotonTransformViewPositionModel.InterpolateOptions.Disabled;
		var interpolateMoveTowardsSpeed = 0.0f;
		var interpolateLerpSpeed = 0.0f;
		switch (gio.locationObject.behaviorType)
		{
			case BehaviorType.Enemy:
				addPhotonTransform = addPhotonAnimator = true;
				interpolateOption = PhotonTransformViewPositionModel.InterpolateOptions.Lerp;
				interpolateLerpSpeed = 3.3333333f;
			break;
			case BehaviorType.iMovable:
				addPhotonTransform = true;
				interpolateOption = PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed;
				ownershipTransfer = OwnershipOption.Takeover;
			break;
			case BehaviorType.Hero:
				addPhotonTransform = addPhotonAnimator = true;
				interpolateOption = PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed;
				interpolateMoveTowardsSpeed = ((rpg.gameobject.Hero)gio).maxSpeed;
				ownershipTransfer = OwnershipOption.Request;
			break;
			default:
				return;
		}
		if (!addPhotonTransform && !addPhotonAnimator)
			return;
		// A -1 ID means the caller is the master: allocate, record as owned and queue for the next
		// broadcast.
		if (viewID == -1)
		{
			viewID = PhotonNetwork.AllocateViewID();
			m_ownedViewIDs[gio.loid] = viewID;
			m_newOwnedViewIDs[gio.loid] = viewID;
		}
		// Hero view IDs are tracked so OnNewAnimatorState can skip remote heroes' animators.
		if (gio.locationObject.behaviorType == BehaviorType.Hero)
		{
			m_heroesViewIDs.Add(viewID);
			if (gio.loid == App.game.currentHeroID)
				m_currentHeroViewID = viewID;
		}
		var nv = gio.gameObject.AddComponent<PhotonView>();
		nv.synchronization = synchronization;
		nv.ownershipTransfer = ownershipTransfer;
		nv.viewID = viewID;
		if (nv.ObservedComponents == null)
			nv.ObservedComponents = new List<Component>();
		if (addPhotonTransform)
		{
			var tv = gio.gameObject.AddComponent<PhotonTransformView>();
			tv.m_PositionModel.SynchronizeEnabled = true;
			tv.m_PositionModel.InterpolateOption = interpolateOption;
			tv.m_PositionModel.InterpolateLerpSpeed = interpolateLerpSpeed;
			tv.m_PositionModel.InterpolateMoveTowardsSpeed = interpolateMoveTowardsSpeed;
			if (synchronizeRotation)
			{
				tv.m_RotationModel.SynchronizeEnabled = true;
				tv.m_RotationModel.InterpolateRotateTowardsSpeed = 1800f;
			}
			nv.ObservedComponents.Add(tv);
		}
		if (addPhotonRigidBody)
		{
			var rv = gio.gameObject.AddComponent<PhotonRigidbodyView>();
			nv.ObservedComponents.Add(rv);
		}
		if (addPhotonAnimator)
		{
			var anim = gio.GetComponent<Animator>();
			if (anim)
			{
				m_id2Animator[viewID] = anim;
				m_animator2ID[anim] = viewID;
			}
		}
		// Non-masters update the object's position every frame and request ownership of their own
		// hero so its movement is sent from this client.
		if (!isMaster)
		{
			m_transformUpdateObjects.Add(gio);
			if (gio.loid == App.game.currentHeroID)
			{
				var pv = gio.GetComponent<PhotonView>();
				if (pv)
					pv.RequestOwnership(); // request hero ownership for move events
			}
		}
	}
	/// <summary>
	/// The master drops the ID from its owned map and logs a mismatch with the view's actual ID.
	/// The animator mapping and Photon components are then removed, and the ID is queued in
	/// m_freedViewID for UpdateMaster to unallocate. Hero tracking is cleared too.
	/// </summary>
	public void DeinitGameItemObject(GameItemObject gio)
	{
		if (!gio)
			return;
		var pv = gio.GetComponent<PhotonView>();
		if (!pv)
			return;
		int viewID;
		if (isMaster)
		{
			if (m_ownedViewIDs.TryGetValue(gio.loid, out viewID))
			{
				m_ownedViewIDs.Remove(gio.loid);
				if (pv.viewID != viewID)
				{
					LOG.ErrorF("Coop.DeinitGameItemObject: game item object name={0} loid={1} view id mismatch. has {2} expected {3}",
						gio.name, gio.loid, pv.viewID, viewID);
				}
			}
		}
		viewID = pv.viewID;
		Animator anim;
		if (m_id2Animator.TryGetValue(viewID, out anim))
		{
			m_id2Animator.Remove(viewID);
			m_animator2ID.Remove(anim);
		}

		var tv = gio.GetComponent<PhotonTransformView>();
		if (tv)
			UnityEngine.Object.Destroy(tv);
		UnityEngine.Object.Destroy(pv);

		m_freedViewID.Add(viewID);

		if (m_currentHeroViewID == viewID)
			m_currentHeroViewID = -1;
		m_heroesViewIDs.RemoveAll((int id) => id == viewID);
	}
	/// <summary>
	/// Requests only when this client is not already the owner.
	/// </summary>
	public void RequestOwnership(GameItemObject gio)
	{
		if (!gio)
			return;
		var pv = gio.GetComponent<PhotonView>();
		if (!pv)
			return;
		if (pv.ownerId != playerID)
			pv.RequestOwnership();
	}
	/// <summary>
	/// Hands the object's view to the player controlling toHeroID; does nothing if the object,
	/// player or view is missing or that player already owns it.
	/// </summary>
	public void TransferOwnership(string loid, string toHeroID)
	{
		var gio = GameItemObject.GetByLOID(loid);
		if (!gio)
			return;
		var pl = GetPlayer(toHeroID);
		if (pl == null)
			return;
		var pv = gio.GetComponent<PhotonView>();
		if (pv && pv.ownerId != pl.playerID)
		{
			pv.TransferOwnership(pl.playerID);
		}
	}
	#region AUX_LOGIC
	/// <summary>
	/// Subscribed only on the master in Init; removes the hero from the game and the player from
	/// both maps.
	/// </summary>
	private void OnPlayerDisconnected(int playerID)
	{
		if (!onGame)
			return;
		var pl = GetPlayerInt(playerID);
		if (pl == null)
			return;
		App.game.RemoveHero(pl.hero);
		m_heroToPlayer.Remove(pl.hero.instanceID);
		m_players.Remove(playerID);

		ClientEvents.SendEvent("notification", Localization.GetUIText("notif_monsters_down"));
	}
	/// <summary>
	/// Raised for each new animator state. States being applied from the network, unmapped
	/// animators and heroes other than the local one are skipped; everything else goes to all
	/// others.
	/// </summary>
	private void OnNewAnimatorState(Animator animator, int stateHash)
	{
		if (m_animatorStateSelfCall)
			return;
		int viewID;
		if (!m_animator2ID.TryGetValue(animator, out viewID))
			return;
		if (m_heroesViewIDs.Contains(viewID) && viewID != m_currentHeroViewID)
			return;
		SendAnimatorState(viewID, stateHash);
	}
	#endregion
	#region AUX
	/// <summary>
	/// Tries eight points 0.6 from the current hero, 45 degrees apart. Each snaps to the
	/// hero-walkable navmesh within 0.4 and is rejected if GetDist2 to any hero is under 0.3. For i
	/// = 2 the offset (0, 0, 0.6) turns 90 degrees about up to (0.6, 0, 0). If all fail, it spawns
	/// one unit above the hero, turned 180 degrees.
	/// </summary>
	private rpg.game.Transformation		FindAddHeroPoint()
	{
		if (!App.game.onLocation)
			return new Transformation();
		const float VALID_DIST = 0.6f;
		const float SAMPLE_DIST = 0.4f;
		const float VALID_HERO_DIST = 0.3f;
		UnityEngine.AI.NavMeshHit hit = new UnityEngine.AI.NavMeshHit();
		var heroPos = new List<Vector3>();
		// Stays at the origin if the current hero has no location object.
		Vector3 pos = Vector3.zero;
		foreach (var hero in App.game.heroes)
		{
			var lo = App.game.location.GetObject(hero.instanceID);
			if (lo == null)
				continue;
			var hpos = lo.transform.position.asVector;
			heroPos.Add(hpos);
			if (hero.instanceID == App.game.currentHeroID)
				pos = hpos;
		}
		for (var i=0; i<8; ++i)
		{
			var v = pos + Quaternion.AngleAxis(45f * i, Vector3.up) * new Vector3(0f, 0f, VALID_DIST);
			if (!UnityEngine.AI.NavMesh.SamplePosition(v, out hit, SAMPLE_DIST, NavMeshAreas.heroWalkableMask))
				continue;
			if (heroPos.Any((Vector3 hpos) => Helpers.GetDist2(hpos, v) < VALID_HERO_DIST))
				continue;
			return new rpg.game.Transformation(hit.position, Quaternion.identity);
		}
		return new rpg.game.Transformation(pos + new Vector3(0f, 1f, 0f), Quaternion.AngleAxis(180f, Vector3.up));
	}
	/// <summary>
	/// Returns null for an unknown Photon ID.
	/// </summary>
	private Player GetPlayerInt(int playerID)
	{
		Player p;
		m_players.TryGetValue(playerID, out p);
		return p;
	}
	/// <summary>
	/// Linear scan by hero instance ID; returns null when no player controls that hero.
	/// </summary>
	private Player GetPlayerInt(string heroID)
	{
		foreach (var kv in m_players)
			if (kv.Value.hero.instanceID == heroID)
				return kv.Value;
		return null;
	}
	#endregion
	#region SEND
	private void SendConnect(Hero hero)
	{
		// The serialized hero goes only to the master, which handles it in UpdateMaster's Connect
		// case.
		m_server.SendEvent((byte)Events.Connect, Serializer.Serialize<Hero>(hero), PUNServer.ReceiverGroup.MasterClient, null);
	}
	private void SendLoadGame(int playerID, byte[] data)
	{
		if (!isMaster)
			return;
		// Carries the joiner's Photon ID as the target list.
		m_server.SendEvent((byte)Events.LoadGame, data, PUNServer.ReceiverGroup.MasterClient, new int[]{playerID});
	}
	/// <summary>
	/// The third string is the world-map save data, the live location state when onLevel, or the
	/// saved state of that location. A playerID of -1 sends with no target list.
	/// </summary>
	private void SendLoadLevel(string locationID, string enterID, bool onLevel, int playerID = -1)
	{
		if (!isMaster)
			return;
		m_streamBuffer.Reset();
		m_streamBuffer.WriteString(locationID);
		m_streamBuffer.WriteString(enterID);
		if (locationID == "level_map")
			m_streamBuffer.WriteString(App.CurrentSave_LoadCustomData<string>("world_map"));
		else
			m_streamBuffer.WriteString(onLevel ? Serializer.Serialize<LocationState>(App.game.GetCurrentLocationState()) : App.LoadLocationState(locationID));
		m_server.SendEvent((byte)Events.LoadLevel, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others, playerID == -1 ? null : new int[]{playerID});
	}
	private void	SendAddHero(byte[] data, int[] players = null)
	{
		if (!isMaster)
			return;
		m_server.SendEvent((byte)Events.AddHero, data, PUNServer.ReceiverGroup.Others, players);
	}
	/// <summary>
	/// Pairs of location object ID and view ID, read back in the same order by OnLocalServerEvent;
	/// an empty map sends nothing.
	/// </summary>
	private void SendSetNetViewIDs(Dictionary<string, int> ids, int playerID = -1)
	{
		if (!isMaster || ids.Count == 0)
			return;
		m_streamBuffer.Reset();
		foreach (var kv in ids)
		{
			m_streamBuffer.WriteString(kv.Key);
			m_streamBuffer.WriteInt(kv.Value);
		}
		m_server.SendEvent((byte)Events.SetNetViewIDs, m_streamBuffer.CloneData(),
			PUNServer.ReceiverGroup.Others, playerID == -1 ? null : new int[]{playerID});
	}
	private void SendAnimatorState(int viewID, int stateHash)
	{
		// A negative view ID or a zero state hash is not sent.
		if (viewID < 0 || stateHash == 0)
			return;
		m_server.SendEvent((byte)Events.AnimatorState, new int[]{viewID, stateHash}, PUNServer.ReceiverGroup.Others, null);
	}
	private void SendReadyToPlay(int photonPlayerID, int playerID = -1)
	{
		m_server.SendEvent((byte)Events.ReadyToPlay, photonPlayerID, PUNServer.ReceiverGroup.Others, playerID == -1 ? null : new int[]{playerID});
	}
	private void SendAgreeToExit(bool agree)
	{
		// Sent to all receivers; ProcessEvent records the flag against the sender's ID.
		m_server.SendEvent((byte)Events.AgreeToExit, agree, PUNServer.ReceiverGroup.All, null);
	}
	private void SendSecrets(int playerID = -1)
	{
		// Totals come from GameHelpers.GetSecrets and are sent only by the master while on a
		// location.
		if (!isMaster || !onGame || !App.game.onLocation)
			return;
		int secretCount, secretsFound;
		GameHelpers.GetSecrets(out secretCount, out secretsFound);
		m_server.SendEvent((byte)Events.Secrets, new int[]{secretCount, secretsFound},
			PUNServer.ReceiverGroup.Others, playerID == -1 ? null : new int[]{playerID});
	}
	private void SendSetGameVariables(string gameVariables)
	{
		if (!isMaster)
			return;
		m_server.SendEvent((byte)Events.SetGameVariables, gameVariables, PUNServer.ReceiverGroup.Others, null);
	}
	// Map-specific events
	public void SendMap_GetHeroPos()
	{
		if (isMaster)
			return;
		m_server.SendEvent((byte)Events.Map_GetHeroPos, PUNServer.ReceiverGroup.MasterClient, null);
	}
	public void SendMap_SetHeroPos(Position pos, int playerID = -1)
	{
		if (!isMaster)
			return;
		m_server.SendEvent((byte)Events.Map_SetHeroPos, pos, PUNServer.ReceiverGroup.Others, playerID ==-1 ? null : new int[]{playerID});
	}
	public void SendMap_OpenTreasure(string levelUID)
	{
		if (!isMaster)
			return;
		m_server.SendEvent((byte)Events.Map_OpenTreasure, levelUID, PUNServer.ReceiverGroup.Others, null);
	}
	readonly List<string> m_tmpStringList = new List<string>(32);
	readonly List<int> m_tmpIntList = new List<int>(32);
	/// <summary>
	/// Health goes to all others whenever hero.uiHealth differs from the last value sent, in both
	/// roles. Non-masters also diff the backpack against m_params and send only changed item
	/// amounts to the master. Amounts up to 255 are written as a byte, others as an int: 12 becomes
	/// one byte, 300 becomes an int, and ProcessEvent accepts both.
	/// </summary>
	public void SendChangedHeroParams()
	{
		var pl = playerInt;
		if (pl == null)
			return;
		{
			var newHealth = pl.hero.uiHealth;
			if (pl.health != newHealth)
			{
				pl.SetHealth(newHealth);
				m_streamBuffer.Reset();
				m_streamBuffer.WriteInt(pl.playerID);
				m_streamBuffer.WriteString(Player.HEALTH_PARAM);
				m_streamBuffer.WriteInt(newHealth);
				m_server.SendEvent((byte)Events.PlayerParams, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.Others, null);
			}
		}
		if (isMaster) // master updates his coop player from hero instance
			return;
		var backpack = pl.hero.backpack;
		m_streamBuffer.Reset();
		m_streamBuffer.WriteInt(pl.playerID);
		var changed = false;
		// Writes amounts of occupied slots whose count differs from what was last sent.
		foreach (var slot in backpack.slots)
		{
			if (slot.empty)
				continue;
			var itemID = slot.item.instanceID;
			var amount = slot.amount;
			if (amount == pl.GetItemAmount(itemID))
				continue;
			pl.SetItemAmount(itemID, amount);
			m_streamBuffer.WriteString(itemID);
			if (amount <= 255)
				m_streamBuffer.WriteByte((byte)amount);
			else
				m_streamBuffer.WriteInt(amount);
			changed = true;
		}
		{
			// Covers items tracked in m_params, including ones gone from the backpack; changes are
			// collected and applied after the loop because the dictionary can't change while it is
			// enumerated.
			m_tmpIntList.Clear();
			m_tmpStringList.Clear();
			foreach (var kv in pl.m_params)
			{
				var k = kv.Key;
				if (!GameItem.IsGameItemID(k))
					continue;
				var amount = backpack.GetAmount(k);
				if (amount == kv.Value)
				{
					// An item already recorded at 0 is pruned without sending it again.
					if (amount == 0)
					{
						m_tmpStringList.Add(k);
						m_tmpIntList.Add(amount);
					}
					continue;
				}
				m_tmpStringList.Add(k);
				m_tmpIntList.Add(amount);
				m_streamBuffer.WriteString(k);
				if (amount <= 255)
					m_streamBuffer.WriteByte((byte)amount);
				else
					m_streamBuffer.WriteInt(amount);
				changed = true;
			}
			// Zero amounts are removed from m_params; others are stored as the new last-sent
			// value.
			for (var i=0; i<m_tmpStringList.Count; ++i)
			{
				var k = m_tmpStringList[i];
				var v = m_tmpIntList[i];
				if (v == 0)
					pl.m_params.Remove(k);
				else
					pl.SetItemAmount(k, v);
			}
		}
		if (changed)
			m_server.SendEvent((byte)Events.PlayerParams, m_streamBuffer.CloneData(), PUNServer.ReceiverGroup.MasterClient, null);
	}
	#endregion
	#region PROCESSORS
	/// <summary>
	/// Handlers shared by both roles.
	/// </summary>
	private void ProcessEvent(PUNServer.Event e)
	{
		var evt = (Events)e.eventCode;
		switch (evt)
		{
			case Events.GameEvent:
			{
				if (onGame)
					GameEvents.SendEvent(e.obj as rpg.game.GameEvents.Event);
			}
			break;
			case Events.AnimatorState:
			{
				// Payload is view ID then state hash; the self-call flag keeps the applied state
				// from being sent back out.
				var data = (int[])e.obj;
				var viewID = data[0];
				var stateHash = data[1];
				m_animatorStateSelfCall = true;
				Animator anim;
				if (m_id2Animator.TryGetValue(viewID, out anim))
					AnimatorState.SetState(anim, stateHash);
				m_animatorStateSelfCall = false;
			}
			break;
			case Events.ReadyToPlay:
			{
				// Activates the ready player's hero object, raises onPlayerReady and shows a
				// notification.
				var pID = (int)e.obj;
				var p = GetPlayerInt(pID);
				if (p != null)
				{
					p.ready = true;
					var go = GameItemObject.GetByLOID(p.hero.instanceID);
					if (go)
						go.gameObject.SetActive(true);
					if (onPlayerReady != null)
						onPlayerReady(p);
					ClientEvents.SendEvent("notification", Localization.GetUIText("notif_monsters_up"));
				}
			}
			break;
			case Events.AgreeToExit:
			{
				var pl = GetPlayerInt(e.senderID);
				if (pl != null)
				{
					pl.agreedToExit = (bool)e.obj;
				}
			}
			break;
			case Events.PlayerParams:
			{
				var data = new ByteStreamBuffer(e.bytes);
				var playerID = data.ReadInt();
				// Payloads whose leading player ID differs from the sender's are ignored; the rest
				// is name and value pairs until the end, where a value may be a byte or an int.
				if (playerID != e.senderID)
					break;
				var pl = GetPlayerInt(playerID);
				if (pl == null)
					break;
				while (!data.end)
				{
					var paramName = data.ReadString();
					var paramValue = data.ReadObject();
					if (paramValue is int)
					{
						pl.m_params[paramName] = (int)paramValue;
					}
					else if (paramValue is byte)
					{
						pl.m_params[paramName] = (int)(byte)paramValue;
					}
					else
					{
						LOG.ErrorF("Coop.ProcessEvent invalid parameter type={0} event={1}",
							paramValue.GetType().FullName, (Events)e.eventCode);
					}
				}
			}
			break;
			case Events.Map_GetHeroPos:
			case Events.Map_SetHeroPos:
			case Events.Map_OpenTreasure:
			{
				// Map events go to onMapEvent subscribers; exceptions they throw are logged, not
				// propagated.
				try
				{
					if (onMapEvent != null)
						onMapEvent(e);
				}
				catch (Exception exc)
				{
					LOG.ExceptionF(exc, "Coop.ProcessEvent: event={0}", (Events)e.eventCode);
				}
			}
			break;
		}
	}
	/// <summary>
	/// Reached on non-masters through Coop_SetViewIDs. Each received ID is stored, and objects that
	/// already exist get their views now; objects created later pick them up in InitGameItemObject.
	/// </summary>
	private void OnLocalServerEvent(IEvent ge)
	{
		var e = ge.As<PUNServer.Event>();
		var evt = (Events)e.eventCode;
		switch (evt)
		{
			case Events.SetNetViewIDs:
			{
				var data = new ByteStreamBuffer(e.bytes);
				while (!data.end)
				{
					var id = data.ReadString();
					var viewID = data.ReadInt();
					m_serverViewIDs[id] = viewID;
					var go = GameItemObject.GetByLOID(id);
					if (go)
						InitGameItemObject(go, viewID);
				}
			}
			break;
			default:
				LOG.ErrorF("Coop.OnLocalServerEvent: no handler for event {0}", e.eventCode);
			break;
		}
	}
	#endregion
	#region EVENTS
	/// <summary>
	/// Call after Init, which sets isMaster. The master records dialog events for replay;
	/// non-masters drop view IDs of deleted items, count found secrets and apply forwarded view
	/// IDs.
	/// </summary>
	public void InitEvents()
	{
		if (isMaster)
		{
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogMessage, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogSelectAnswer, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogItemID, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogPlayAnimation, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogPlaySound, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogFaceExpression, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogFXSound, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_DialogEnd, this, (Coop me, rpg.game.IEvent e) => {
				me.OnDialogEvent(e);
			});
		}
		else
		{
			GameEvents.SubscribeForEvent(QHEventType.A2M_GameItemDeleted, this, (Coop me, rpg.game.IEvent e) => {
				me.OnGameItemDeleted(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.M2A_OnSecretFound, this, (Coop me, rpg.game.IEvent e) => {
				me.OnSecretFound(e);
			});
			GameEvents.SubscribeForEvent(QHEventType.Coop_SetViewIDs, this, (Coop me, rpg.game.IEvent e) => {
				me.OnLocalServerEvent(e);
			});
		}
	}
	/// <summary>
	/// The event's receiver is the deleted item's location object ID; it is removed from all three
	/// view ID maps.
	/// </summary>
	void OnGameItemDeleted(rpg.game.IEvent e)
	{
		if (m_serverViewIDs.ContainsKey(e.receiver))
		{
			m_serverViewIDs.Remove(e.receiver);
		}
		if (m_ownedViewIDs.ContainsKey(e.receiver))
		{
			m_ownedViewIDs.Remove(e.receiver);
		}
		if (m_newOwnedViewIDs.ContainsKey(e.receiver))
		{
			m_newOwnedViewIDs.Remove(e.receiver);
		}
	}
	/// <summary>
	/// Expects OnLocationLoaded to have created m_locationData already.
	/// </summary>
	void OnSecretFound(rpg.game.IEvent e)
	{
		m_locationData.secretsFound++;
	}
	/// <summary>
	/// DialogEnd clears the recording, so a late joiner is replayed only the dialog still in
	/// progress.
	/// </summary>
	void OnDialogEvent(IEvent e)
	{
		if (e.eventType == QHEventType.M2A_DialogEnd)
			m_dialogEvents.Clear();
		else
			m_dialogEvents.Add(e);
	}
	#endregion
}

}
