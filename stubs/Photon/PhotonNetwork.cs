// Stand-in for PUN's PhotonNetwork: offline mode, and an in-process server (lobbies, rooms, players, events) for
// the cloud and LAN modes. Callbacks are sent by name to every live MonoBehaviour that declares them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	/// <summary>View ids per player: a player's ids are its actor id * MAX_VIEW_IDS + 1 .. 999.</summary>
	public const int MAX_VIEW_IDS = 1000;

	public static EventCallback OnEventCall;
	public static ServerSettings PhotonServerSettings;
	/// <summary>Test hook: an event raised to a simulated remote player (actor id, event code, content).</summary>
	public static Action<int, byte, object> onSimulatedEvent;

	private static ConnectionState s_state = ConnectionState.Disconnected;
	private static bool s_offline;
	private static TypedLobby s_lobby;
	private static Room s_room;
	private static readonly PhotonPlayer s_player = new PhotonPlayer(-1, "");
	private static readonly List<Room> s_rooms = new List<Room>();
	private static readonly HashSet<int> s_viewIDs = new HashSet<int>();
	private static readonly Queue<Action> s_replies = new Queue<Action>();
	private static PhotonHandler s_handler;

	public static bool connected { get { return s_state == ConnectionState.Connected; } }
	public static ConnectionState connectionState { get { return s_state; } }
	public static bool offlineMode { get { return s_offline; } }
	public static bool inRoom { get { return s_room != null; } }
	public static bool isMasterClient { get { return s_offline || s_room != null && s_room.masterId == s_player.ID; } }
	public static PhotonPlayer player { get { return s_player; } }
	public static PhotonPlayer masterClient { get { return s_room == null ? null : PhotonPlayer.Find(s_room.masterId); } }
	public static PhotonPlayer[] playerList { get { return s_room == null ? new[] { s_player } : s_room.players.ToArray(); } }
	public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => p != s_player).ToArray(); } }
	public static string playerName { get { return s_player.NickName; } set { s_player.NickName = value; } }

	public static List<TypedLobbyInfo> LobbyStatistics
	{
		get
		{
			return s_rooms.GroupBy(r => r.lobby.Name + "|" + r.lobby.Type)
				.Select(g => new TypedLobbyInfo(g.First().lobby, g.Count(), g.Sum(r => r.PlayerCount))).ToList();
		}
	}

	public static bool OverrideBestCloudServer(CloudRegionCode region) { return true; }

	public static int GetPing() { return 0; }

	/// <summary>OfflineMode connects at once; the other host types connect to the in-process server (replies next frame).</summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (s_state != ConnectionState.Disconnected || PhotonServerSettings == null || PhotonServerSettings.HostType == ServerSettings.HostingOption.NotSet)
			return false;
		s_offline = PhotonServerSettings.HostType == ServerSettings.HostingOption.OfflineMode;
		s_state = ConnectionState.Connecting;
		Reply(() =>
		{
			s_state = ConnectionState.Connected;
			Send("OnConnectedToPhoton");
			Send("OnConnectedToMaster");
		});
		return true;
	}

	/// <summary>Leaves the room (OnLeftRoom) and disconnects (OnDisconnectedFromPhoton).</summary>
	public static void Disconnect()
	{
		if (s_state == ConnectionState.Disconnected || s_state == ConnectionState.Disconnecting)
			return;
		s_state = ConnectionState.Disconnecting;
		Reply(() =>
		{
			if (s_room != null)
			{
				LeaveRoom();
				Send("OnLeftRoom");
			}
			s_lobby = null;
			s_offline = false;
			s_state = ConnectionState.Disconnected;
			Send("OnDisconnectedFromPhoton");
		});
	}

	public static bool JoinLobby() { return JoinLobby(TypedLobby.Default); }

	public static bool JoinLobby(TypedLobby lobby)
	{
		if (!connected || s_offline || s_room != null)
			return false;
		s_lobby = lobby ?? TypedLobby.Default;
		Reply(() =>
		{
			Send("OnJoinedLobby");
			Send("OnReceivedRoomListUpdate");
		});
		return true;
	}

	/// <summary>The visible rooms of the current lobby, with the properties listed for the lobby.</summary>
	public static RoomInfo[] GetRoomList()
	{
		if (s_lobby == null)
			return new RoomInfo[0];
		return s_rooms.Where(r => r.options.IsVisible && r.lobby.Same(s_lobby)).Select(r => r.Listing()).ToArray();
	}

	public static bool CreateRoom(string roomName) { return CreateRoom(roomName, null, null); }

	/// <summary>Offline: the local room. Online: a room on the in-process server, listed in its lobby; the creator is its master.</summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!connected || s_room != null)
			return false;
		Reply(() =>
		{
			if (!s_offline && s_rooms.Exists(r => r.Name == roomName))
			{
				Send("OnPhotonCreateRoomFailed", (object)new object[] { (short)-1, "A room named '" + roomName + "' exists." });
				return;
			}
			var room = new Room(roomName, roomOptions ?? new RoomOptions(), typedLobby ?? TypedLobby.Default);
			if (!s_offline)
				s_rooms.Add(room);
			EnterRoom(room);
			Send("OnCreatedRoom");
			Send("OnJoinedRoom");
		});
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!connected || s_offline || s_room != null)
			return false;
		Reply(() =>
		{
			var room = s_rooms.Find(r => r.Name == roomName);
			if (room == null || room.MaxPlayers != 0 && room.PlayerCount >= room.MaxPlayers)
			{
				Send("OnPhotonJoinRoomFailed", (object)new object[] { (short)-1, room == null ? "The room does not exist." : "The room is full." });
				return;
			}
			EnterRoom(room);
			Send("OnJoinedRoom");
		});
		return true;
	}

	public static int AllocateViewID()
	{
		var id = Math.Max(s_player.ID, 0) * MAX_VIEW_IDS + 1;
		while (s_viewIDs.Contains(id))
			id++;
		if (id % MAX_VIEW_IDS == 0)
			throw new Exception("AllocateViewID: player " + s_player.ID + " is out of view ids.");
		s_viewIDs.Add(id);
		return id;
	}

	public static void UnAllocateViewID(int viewID) { s_viewIDs.Remove(viewID); }

	/// <summary>
	/// Sends to TargetActors, else to the Receivers group. The local player gets it through OnEventCall (at once offline,
	/// next frame online); a simulated player through onSimulatedEvent. The content is delivered as the same object.
	/// </summary>
	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		if (s_room == null)
			return false;
		options = options ?? new RaiseEventOptions();
		var sender = s_player.ID;
		foreach (var p in s_room.players.ToArray())
		{
			var to = options.TargetActors != null ? Array.IndexOf(options.TargetActors, p.ID) >= 0
				: options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.Others ? p.ID != sender : p.ID == s_room.masterId);
			if (!to)
				continue;
			if (p == s_player)
				Reply(() => Deliver(eventCode, eventContent, sender));
			else if (onSimulatedEvent != null)
				onSimulatedEvent(p.ID, eventCode, eventContent);
		}
		return true;
	}

	/// <summary>Test hook: a remote player with this actor id and name joins the current room (OnPhotonPlayerConnected).</summary>
	public static void SimulateJoin(int actorId, string name)
	{
		var room = s_room;
		if (room == null)
			return;
		Reply(() =>
		{
			var p = new PhotonPlayer(actorId, name);
			room.Add(p);
			if (room == s_room)
				Send("OnPhotonPlayerConnected", p);
		});
	}

	/// <summary>Test hook: a remote player leaves the current room; if it was the master, the lowest actor id becomes master.</summary>
	public static void SimulateLeave(int actorId)
	{
		Reply(() =>
		{
			var p = PhotonPlayer.Find(actorId);
			if (s_room == null || p == null || p == s_player)
				return;
			s_room.players.Remove(p);
			Send("OnPhotonPlayerDisconnected", p);
			if (s_room.masterId != actorId)
				return;
			s_room.masterId = s_room.players.Min(x => x.ID);
			Send("OnMasterClientSwitched");
		});
	}

	/// <summary>Test hook: an event from a remote player arrives at OnEventCall (next frame).</summary>
	public static void SimulateEvent(byte eventCode, object content, int senderId)
	{
		Reply(() => Deliver(eventCode, content, senderId));
	}

	private static void EnterRoom(Room room)
	{
		s_lobby = null;
		s_player.ID = room.nextActor;
		room.Add(s_player);
		s_room = room;
	}

	/// <summary>The room stays on the server while players remain in it, the lowest actor id becoming master.</summary>
	private static void LeaveRoom()
	{
		s_room.players.Remove(s_player);
		if (s_room.players.Count == 0)
			s_rooms.Remove(s_room);
		else if (s_room.masterId == s_player.ID)
			s_room.masterId = s_room.players.Min(x => x.ID);
		s_room = null;
		s_player.ID = -1;
		s_viewIDs.Clear();
	}

	private static void Deliver(byte eventCode, object content, int senderId)
	{
		if (OnEventCall != null)
			OnEventCall(eventCode, content, senderId);
	}

	/// <summary>A server reply: at once in offline mode, else from the player loop on the next frame.</summary>
	private static void Reply(Action reply)
	{
		if (s_offline)
		{
			reply();
			return;
		}
		if (!s_handler)
		{
			var go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_handler = go.AddComponent<PhotonHandler>();
		}
		s_replies.Enqueue(reply);
	}

	internal static void DispatchReplies()
	{
		for (var n = s_replies.Count; n > 0; n--)
			s_replies.Dequeue()();
	}

	private static void Send(string message, params object[] args)
	{
		foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			Engine.Send(mb, message, args);
	}
}

/// <summary>The hidden object whose Update delivers the in-process server's replies.</summary>
internal class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.DispatchReplies();
	}
}
