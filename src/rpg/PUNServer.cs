/*
 * Wraps Photon networking in one persistent component: connecting in offline, LAN or cloud mode,
 * creating and joining password-checked rooms, caching the lobby room list, and tracking
 * mastership and the other players present. Each public request stores its success and failure
 * callbacks in an ActionParams field. The matching Photon callback invokes that field and nulls
 * it, so each request completes once and a second request of the same kind is refused while one is
 * pending. The buffers and event lists declared here are shared with the event-queuing code of
 * this partial class.
 */
using ExitGames.Client.Photon;
using rpg.game;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using pellavel;
using UnityEngine;

namespace rpg
{
	public partial class PUNServer : MonoBehaviour
	{
		/// <summary>
		/// Cloud connections create and browse rooms in this named lobby, while LAN uses the
		/// default lobby. CreateGame and OnConnectedToMaster must pick the same lobby for rooms to
		/// be listed.
		/// </summary>
		static readonly TypedLobby LOBBY = new TypedLobby("steam_online", LobbyType.Default);

		public event Action onConnected;
		public event Action onDisconnected;
		public event Action onJoinedRoom;
		public event Action onLeftRoom;
		public event Action onMasterDisconnected;
		public event Action onGameListUpdated;
		public event Action<int> onPlayerConnected;
		public event Action<int> onPlayerDisconnected;

		public bool connected { get { return PhotonNetwork.connected; } }
		public bool disconnected { get { return PhotonNetwork.connectionState == ConnectionState.Disconnected; } }
		public bool offlineMode { get { return PhotonNetwork.offlineMode; } }
		public bool isCoop { get; private set; }
		/// <summary>
		/// A client that joined someone else's room has m_joined set, so it never counts as master,
		/// even if Photon later makes it master client.
		/// </summary>
		public bool isMaster { get { return PhotonNetwork.isMasterClient && !m_joined; } }
		/// <summary>
		/// Becomes false once the master client switches, even though the room is still joined.
		/// </summary>
		public bool inGame { get { return PhotonNetwork.inRoom && !m_masterDisconnected; } }
		public string playerID { get; private set; }
		public string playerName { get { return PhotonNetwork.playerName; } }
		public int masterID { get { return PhotonNetwork.masterClient.ID; } }
		public int photonPlayerID { get { return PhotonNetwork.player.ID; } }
		public PhotonPlayer photonPlayer { get { return PhotonNetwork.player; } }
		public bool lanMode { get { return m_connectionType == ConnectionType.Lan; } }
		public bool onlineMode { get { return m_connectionType == ConnectionType.Cloud; } }
		/// <summary>
		/// A ping above 300 ms counts as a bad connection.
		/// </summary>
		public bool badConnection { get { return PhotonNetwork.GetPing() > 300; } }

		private string m_gameVersion;
		private ActionParams m_connectParams;
		private ActionParams m_joinGameParams;
		private ActionParams m_createGameParams;

		private const bool SQL_LOBBY = false;
		/// <summary>
		/// Keys under which CreateGame stores the owner's player ID, the game name, the owner name
		/// and the password hash in room properties; OnReceivedRoomListUpdate reads them back.
		/// </summary>
		private const string playerIDPropertyName = "C0";
		private const string gameNamePropertyName = "gn";
		private const string playerNamePropertyName = "pn";
		private const string passwordPropertyName = "pw";
		
		/// <summary>
		/// 1 MiB scratch space, used as the compression target when sending and the decompression
		/// target when receiving.
		/// </summary>
		private byte[] m_buffer = new byte[1024 * 1024];
		/// <summary>
		/// Collects one batch of serialized events before it is raised.
		/// </summary>
		private ByteStreamBuffer m_streamBuffer = new ByteStreamBuffer(1024 * 1024);
		private ConnectionType m_connectionType;
		private bool m_joined;
		private bool m_masterDisconnected;

		/// <summary>
		/// Filled by incoming events and drained by PeekEvent and PopEvent.
		/// </summary>
		private Queue<Event> m_receivedEvents = new Queue<Event>(100);

		/// <summary>
		/// Double-buffered: new events go into m_toSendEvents while ProcessEvents swaps the lists
		/// and walks m_sendingEvents.
		/// </summary>
		private List<ServerEvent> m_toSendEvents = new List<ServerEvent>(100);
		private List<ServerEvent> m_sendingEvents = new List<ServerEvent>(100);

		private List<Game> m_currentGames = new List<Game>();

		/// <summary>
		/// Photon actor IDs of the other players, kept by the player connect and disconnect
		/// callbacks. A master with an empty list skips sending batches.
		/// </summary>
		private List<int> m_otherPlayers = new List<int>();

		private List<ServerEvent> m_gameEventsToMerge = new List<ServerEvent>(100);
		private List<ServerEvent> m_mergedEvents = new List<ServerEvent>(100);

		private void Awake()
		{
			// Keeps the component, its queues and its connection state alive across scene loads.
			DontDestroyOnLoad(this);
		}
		
		/// <summary>
		/// Each call adds another OnEventCall handler, so calling it twice would forward every
		/// received event twice.
		/// </summary>
		public void Init(string gameVersion)
		{
			m_gameVersion = gameVersion;
			PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);
			PhotonNetwork.OnEventCall += (byte eventCode, object content, int senderID) => { OnEvent((Events)(eventCode), content, senderID); };
		}

		public void SetPlayerID(string playerID)
		{
			this.playerID = playerID;
		}

		public void SetPlayerName(string playerName)
		{
			PhotonNetwork.playerName = playerName;
		}

		/// <summary>
		/// Refused unless fully disconnected. It builds fresh server settings on each call, and the
		/// outcome arrives later through OnConnectedToMaster or a failure callback, which consume
		/// m_connectParams. If Photon rejects the call at once, the params are dropped and neither
		/// callback runs.
		/// </summary>
		public bool Connect(ConnectionType connectionType, Action onSuccess = null, Action onFailed = null)
		{
			if(!disconnected)
				return false;

			m_connectionType = connectionType;
			// LAN and cloud both count as coop.
			isCoop = connectionType != ConnectionType.Offline;

			m_connectParams = new ActionParams();
			m_connectParams.onSuccess = onSuccess;
			m_connectParams.onFailed = onFailed;

			var serverSettings = ScriptableObject.CreateInstance<ServerSettings>();
			serverSettings.AppID = "YOUR_PHOTON_APP_ID";
			serverSettings.JoinLobby = false;
			serverSettings.PreferredRegion = CloudRegionCode.none;

			switch(connectionType)
			{
				case ConnectionType.Offline:
                    serverSettings.HostType = ServerSettings.HostingOption.OfflineMode;
					break;
				case ConnectionType.Lan:
					serverSettings.HostType = ServerSettings.HostingOption.SelfHosted;
					break;
				case ConnectionType.Cloud:
					serverSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
					serverSettings.PreferredRegion = CloudRegionCode.us;
					break;
			}
			serverSettings.ServerAddress = String.Empty;

			PhotonNetwork.PhotonServerSettings = serverSettings;
			var result = PhotonNetwork.ConnectUsingSettings(m_gameVersion);

			if(!result)
				m_connectParams = null;

			return result;
		}

		/// <summary>
		/// When already disconnected, the callback runs at once and Clear is skipped. Otherwise a
		/// one-shot handler on onDisconnected clears state, calls back and unsubscribes itself. It
		/// fires on whichever of the three disconnect callbacks arrives first.
		/// </summary>
		public void Disconnect(Action onDisconnected)
		{
			if(disconnected)
			{
				if(onDisconnected != null)
					onDisconnected();
				return;
			}

			Action handler = null;
			handler = () =>
			{
				Clear();

				if(onDisconnected != null)
					onDisconnected();
				
				this.onDisconnected -= handler;
			};

			this.onDisconnected += handler;

			PhotonNetwork.Disconnect();
		}

		private void Clear()
		{
			isCoop = false;
			m_joined = false;
			m_masterDisconnected = false;
			m_connectParams = null;
			m_createGameParams = null;
			m_joinGameParams = null;
			m_receivedEvents.Clear();
			m_toSendEvents.Clear();
			m_sendingEvents.Clear();
			m_currentGames.Clear();
			m_otherPlayers.Clear();
		}

		public bool CreateGame(string gameName, string password, Action onSuccess = null, Action onFailed = null)
		{
			// ActionParams converts to bool as a null check, so a create that is still pending
			// makes this return false.
			if(!connected || m_createGameParams)
				return false;

			m_createGameParams = new ActionParams();
			m_createGameParams.onSuccess = onSuccess;
			m_createGameParams.onFailed = onFailed;

			// Only a SHA-256 hash is stored, and it is published to the lobby so clients can check
			// passwords before joining. An empty password stores an empty string, which
			// Game.needPassword reads as no password.
			var passwordHash = String.IsNullOrEmpty(password) ? string.Empty : ComputeHash(password);
			// Substring(24) keeps the last 12 hex digits of the 36-character GUID text; for
			// example, player "p1" gives a room name like "p1|1a2b3c4d5e6f".
			var roomName = playerID + "|" + System.Guid.NewGuid().ToString().Substring(24);
			var roomOptions = new RoomOptions()
			{
				CustomRoomProperties = 
					new Hashtable()
					{
                        {playerIDPropertyName, playerID},
						{gameNamePropertyName, gameName},
						{playerNamePropertyName, playerName},
						{passwordPropertyName, passwordHash},
					},
				CustomRoomPropertiesForLobby = new [] { playerIDPropertyName, gameNamePropertyName, playerNamePropertyName, passwordPropertyName },
				MaxPlayers = GlobalParams.MAX_PLAYERS,
				PublishUserId = false,
				IsVisible = true
			};
			var result = PhotonNetwork.CreateRoom(roomName, roomOptions, lanMode ? TypedLobby.Default : LOBBY);

			if(!result)
				m_createGameParams = null;

			return result;
		}

		public bool CreateGameOffline()
		{
			return PhotonNetwork.CreateRoom("offline");
		}

		/// <summary>
		/// Compares hashes against the cached lobby list. An unknown game gives false, and a game
		/// without a password gives true for any input.
		/// </summary>
		public bool CheckPassword(string gameID, string password)
		{
			var game = m_currentGames.FirstOrDefault(g => g.gameID == gameID);

			if(game == null)
				return false;

			return !game.needPassword || game.pw == ComputeHash(password);
		}

		/// <summary>
		/// Looks the room up in the cached lobby list, so it returns false without a network call
		/// when the game is missing or the password hash differs.
		/// </summary>
		public bool JoinGame(string gameID, string password, Action onSuccess = null, Action onFailed = null)
		{
			if(!connected || m_joinGameParams)
				return false;
			
			RoomInfo room = null;

			foreach(var game in m_currentGames)
			{
				if(game.gameID != gameID)
					continue;

				if(game.needPassword && game.pw != ComputeHash(password))
					continue;
				
				room = game.room;
				break;
			}

			if(room == null)
				return false;

            m_joinGameParams = new ActionParams();
            m_joinGameParams.onSuccess = onSuccess;
            m_joinGameParams.onFailed = onFailed;

            var result = PhotonNetwork.JoinRoom(room.Name);

            if(!result)
                m_joinGameParams = null;

			return result;
		}

		public IGame[] GetGameList()
		{
			return m_currentGames.ToArray();
		}

		public void UpdateCurrentGames(string[] friendList)
		{
		}

		/// <summary>
		/// Null is hashed as an empty string.
		/// </summary>
		private string ComputeHash(string value)
		{
			using(var sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
		}

		#region PhotonEvents

		void OnConnectedToPhoton()
		{
		}

		/// <summary>
		/// Completes a pending Connect, then joins the lobby that matches the connection type so
		/// that room list updates start arriving.
		/// </summary>
		void OnConnectedToMaster()
		{
			if(m_connectParams)
			{
				if(m_connectParams.onSuccess != null)
					m_connectParams.onSuccess();

				m_connectParams = null;
			}

            if (onConnected != null)
                onConnected();

            if (lanMode) PhotonNetwork.JoinLobby(); 
            else PhotonNetwork.JoinLobby(LOBBY);
    }

		/// <summary>
		/// This failure path and OnConnectionFail both fail any pending Connect and raise
		/// onDisconnected, which also completes a pending Disconnect handler.
		/// </summary>
		void OnFailedToConnectToPhoton(DisconnectCause cause)
		{
			if(m_connectParams)
			{
				if(m_connectParams.onFailed != null)
					m_connectParams.onFailed();

				m_connectParams = null;
			}

			if(onDisconnected != null)
				onDisconnected();
		}

		void OnConnectionFail(DisconnectCause cause)
		{
			if(m_connectParams)
			{
				if(m_connectParams.onFailed != null)
					m_connectParams.onFailed();
				
				m_connectParams = null;
			}

			if(onDisconnected != null)
				onDisconnected();
		}

		void OnDisconnectedFromPhoton()
		{
			if(onDisconnected != null)
				onDisconnected();
		}

		void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
		{
			// The ID is added before listeners run, and their exceptions are swallowed, so the
			// list stays accurate even if a listener throws.
			m_otherPlayers.Add(newPlayer.ID);

			try
			{
				if(onPlayerConnected != null)
					onPlayerConnected(newPlayer.ID);
			}
			catch
			{
			}
		}

		void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
		{
			try
			{
				if(onPlayerDisconnected != null)
					onPlayerDisconnected(otherPlayer.ID);
			}
			catch
			{
			}

			// Removed after listeners run, so they still see the ID in m_otherPlayers.
			m_otherPlayers.Remove(otherPlayer.ID);
		}

		void OnPhotonRandomJoinFailed(object[] codeAndMsg)
		{
		}

		/// <summary>
		/// Ends the session for this client, so inGame turns false.
		/// </summary>
		void OnMasterClientSwitched()
		{
			m_masterDisconnected = true;

			if(onMasterDisconnected != null)
				onMasterDisconnected();
		}

		void OnPhotonMaxCccuReached()
		{
		}

		void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
		{
			UnityEngine.Debug.LogFormat("OnPhotonPlayerPropertiesChanged:{0}", playerAndUpdatedProps);
		}

		void OnUpdatedFriendList()
		{
		}

		void OnOwnershipRequest(object[] viewAndPlayer)
		{
			// Grants every ownership request whose view and requesting player are both present.
			var view = viewAndPlayer[0] as PhotonView;
			var requestedFrom = viewAndPlayer[1] as PhotonPlayer;
			
			if(!view || requestedFrom == null)
				return;

			view.TransferOwnership(requestedFrom);
		}

		void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
		{
		}

		void OnOwnershipTransfered(object[] viewAndPlayers)
		{
		}

		void OnJoinedLobby()
		{
		}

		void OnLeftLobby()
		{
		}

		void OnLobbyStatisticsUpdate()
		{
			UnityEngine.Debug.LogFormat("OnLobbyStatisticsUpdate count={0}", PhotonNetwork.LobbyStatistics.Count);
			PhotonNetwork.LobbyStatistics.ForEach(i => UnityEngine.Debug.Log(i.ToString()));
		}

		void OnCreatedRoom()
		{
			// The creator is not a joiner, so isMaster follows Photon's master flag.
			m_joined = false;
			if(m_createGameParams)
			{
				if(m_createGameParams.onSuccess != null)
					m_createGameParams.onSuccess();

				m_createGameParams = null;
			}

			STAT.OnCreatedCoopGame();
		}

		void OnPhotonCreateRoomFailed(object[] codeAndMsg)
		{
			if(m_createGameParams)
			{
				if(m_createGameParams.onFailed != null)
					m_createGameParams.onFailed();

				m_createGameParams = null;
			}
		}

		void OnJoinedRoom()
		{
			// False for the room's creator, who is master here. True for anyone joining another
			// player's room, which keeps isMaster false for them.
			m_joined = !PhotonNetwork.isMasterClient;

			if(m_joinGameParams)
			{
				if(m_joinGameParams.onSuccess != null)
					m_joinGameParams.onSuccess();
				
				m_joinGameParams = null;
			}

			if(onJoinedRoom != null)
				onJoinedRoom();

			STAT.OnJoinedCoopGame(PhotonNetwork.playerList.Length);
		}

		void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
			m_joined = false;

			if(m_joinGameParams)
			{
				if(m_joinGameParams.onFailed != null)
					m_joinGameParams.onFailed();

				m_joinGameParams = null;
			}
		}

		void OnLeftRoom()
		{
			m_joined = false;

			if(onLeftRoom != null)
				onLeftRoom();
			UnityEngine.Debug.LogError("OnLeftRoom");
        }

		/// <summary>
		/// Rebuilds the cached list from scratch. Rooms without a string game name are left out,
		/// and a missing or non-string owner ID, owner name or password stays null.
		/// </summary>
		void OnReceivedRoomListUpdate()
		{
			var rooms = PhotonNetwork.GetRoomList();
			UnityEngine.Debug.LogFormat("OnReceivedRoomListUpdate count={0}", rooms.Length);
			m_currentGames.Clear();

			foreach(var room in PhotonNetwork.GetRoomList())
			{
				object customData;
				if(!room.CustomProperties.TryGetValue(gameNamePropertyName, out customData) ||
                   !(customData is string))
					continue;
                
                object property;
                string ownerID = null;
                string ownerName = null;
                string pw = null;

                if (room.CustomProperties.TryGetValue(playerIDPropertyName, out property))
                {
                    ownerID = property as string;
                }
                if(room.CustomProperties.TryGetValue(playerNamePropertyName, out property))
                {
                    ownerName = property as string;
                }
                if (room.CustomProperties.TryGetValue(passwordPropertyName, out property))
                {
                    pw = property as string;
                }

				var game = new Game();
				game.gameName = (string)customData;
				game.room = room;
                game.ownerID = ownerID;
                game.ownerName = ownerName;
                game.pw = pw;
				m_currentGames.Add(game);
			}

			if(onGameListUpdated != null)
				onGameListUpdated();
		}
		
		void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
		{
		}

		#endregion

		/// <summary>
		/// A received event as handed to consumers. bytes is set only when the payload is a byte
		/// array, and As returns null when the payload is not of the requested type.
		/// </summary>
		public class Event
		{
			public byte eventCode;
            public int senderID;
			public object obj;
			public byte[] bytes;

			public Event(byte eventType, object obj, int senderID)
			{
				this.eventCode = eventType;
				this.obj = obj;
				this.senderID = senderID;

				if(obj is byte[])
					bytes = (byte[])obj;
			}

			public T As<T>() where T : class
			{
				return obj as T;
			}
		}

		/// <summary>
		/// Codes used on the wire. GameEvent shares the value 250 with FirstReserved.
		/// </summary>
		public enum Events : byte
		{
			CustomEvent = 0,
			EventArray = 1,
			EventArray_Compressed = 2,
			GameEvent = 250,
			FirstReserved = 250,
			GameEvent_Complex = 251
		}

		public enum ConnectionType
		{
			Offline,
			Lan,
			Cloud,
		}

		/// <summary>
		/// Converted to Photon's receiver enum by numeric value. Self is used only for local
		/// delivery, and ProcessEvents never forwards it.
		/// </summary>
		public enum ReceiverGroup : byte
		{
			Others,			///< Default. Anyone else gets the event.
			All,			///< Everyone in the same room gets the event, including the sender.
			MasterClient,	///< The master client of the same room gets this event.
			Self,			///< The sender receives the event back.
		}

		/// <summary>
		/// gameID is the Photon room name, which JoinGame passes to JoinRoom. pw holds the
		/// published hash, and a null or empty pw means no password.
		/// </summary>
		private class Game : IGame
		{
			public string gameName { get; set; }
			public string gameID { get { return room.Name; } }
			public int playerCount { get { return room.PlayerCount; } }
			public int maxPlayerCount { get { return room.MaxPlayers; } }
			public bool needPassword { get { return !String.IsNullOrEmpty(pw); } }
            public string ownerID { get; set; }
            public string ownerName { get; set; }
			public string pw { get; set; }
			public RoomInfo room { get; set; }
		}

		public interface IGame
		{
			string gameName { get; }
			string gameID { get; }
			int playerCount { get; }
			int maxPlayerCount { get; }
			bool needPassword { get; }
			string ownerID { get; }
			string ownerName { get; }
		}
		
		/// <summary>
		/// A queued outgoing event. gameEventCode is used only for CustomEvent, and
		/// RaiseMergedEvents rewrites eventType and eventContent on the first event of each batch.
		/// </summary>
		[Serializable]
		public class ServerEvent
		{
			public Events eventType;
			public object eventContent;
			public bool sendReliable;
			public RaiseEventOptions options;
			public byte gameEventCode;
			public QHEventType qhEventType;
		}

		/// <summary>
		/// The implicit bool lets the callback fields be tested with if(field) as a null check.
		/// </summary>
		private class ActionParams
		{
			public Action onSuccess;
			public Action onFailed;

			public static implicit operator bool(ActionParams r)
			{
				return r != null;
			}
		}
	}
}
