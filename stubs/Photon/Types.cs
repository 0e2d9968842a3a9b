// Stand-in for PUN's plain types: players, rooms, lobbies, event and room options, server settings.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public enum CloudRegionCode { none, us }

public enum EventCaching { DoNotCache }

/// <summary>Parameter type of the connection failure callbacks; the in-process server never fails.</summary>
public enum DisconnectCause { }

public class PhotonPlayer
{
	internal PhotonPlayer(int id, string nickName) { ID = id; NickName = nickName; }

	public int ID { get; internal set; }
	public string NickName { get; set; }

	/// <summary>The player with this actor id in the current room, or null.</summary>
	public static PhotonPlayer Find(int id) { return PhotonNetwork.playerList.FirstOrDefault(p => p.ID == id); }
}

public class RaiseEventOptions
{
	public EventCaching CachingOption;
	public ReceiverGroup Receivers;
	/// <summary>When set, the event goes to these actors only and Receivers is not used.</summary>
	public int[] TargetActors;
}

public class RoomOptions
{
	public Hashtable CustomRoomProperties;
	/// <summary>The keys of CustomRoomProperties that the lobby's room list shows.</summary>
	public string[] CustomRoomPropertiesForLobby;
	public byte MaxPlayers;
	public bool PublishUserId;
	public bool IsVisible = true;
}

/// <summary>A room as the lobby lists it.</summary>
public class RoomInfo
{
	protected int m_playerCount;

	internal RoomInfo(string name, int playerCount, byte maxPlayers, Hashtable properties)
	{
		Name = name;
		m_playerCount = playerCount;
		MaxPlayers = maxPlayers;
		CustomProperties = properties;
	}

	public string Name { get; private set; }
	public virtual int PlayerCount { get { return m_playerCount; } }
	public byte MaxPlayers { get; private set; }
	public Hashtable CustomProperties { get; private set; }
}

/// <summary>A room on the in-process server (or the offline room): its players, master client and lobby.</summary>
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal readonly RoomOptions options;
	internal readonly TypedLobby lobby;
	internal int masterId, nextActor = 1;

	internal Room(string name, RoomOptions options, TypedLobby lobby)
		: base(name, 0, options.MaxPlayers, options.CustomRoomProperties ?? new Hashtable())
	{
		this.options = options;
		this.lobby = lobby;
	}

	public override int PlayerCount { get { return players.Count; } }

	internal void Add(PhotonPlayer p)
	{
		players.Add(p);
		nextActor = System.Math.Max(nextActor, p.ID + 1);
		if (masterId == 0)
			masterId = p.ID;
	}

	/// <summary>What the lobby shows: the properties named for the lobby only.</summary>
	internal RoomInfo Listing()
	{
		var shown = new Hashtable();
		foreach (var key in options.CustomRoomPropertiesForLobby ?? new string[0])
			if (CustomProperties.ContainsKey(key))
				shown[key] = CustomProperties[key];
		return new RoomInfo(Name, PlayerCount, MaxPlayers, shown);
	}
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby("", LobbyType.Default);

	public string Name;
	public LobbyType Type;

	public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }

	internal bool Same(TypedLobby other) { return other.Name == Name && other.Type == Type; }
}

public class TypedLobbyInfo : TypedLobby
{
	public int RoomCount, PlayerCount;

	internal TypedLobbyInfo(TypedLobby lobby, int roomCount, int playerCount) : base(lobby.Name, lobby.Type)
	{
		RoomCount = roomCount;
		PlayerCount = playerCount;
	}

	public override string ToString() { return string.Format("TypedLobbyInfo '{0}'[{1}] rooms: {2} players: {3}", Name, Type, RoomCount, PlayerCount); }
}

/// <summary>How ConnectUsingSettings connects: OfflineMode, or (SelfHosted, PhotonCloud) the in-process server.</summary>
public class ServerSettings : ScriptableObject
{
	public enum HostingOption { NotSet, PhotonCloud, SelfHosted, OfflineMode }

	public string AppID;
	public bool JoinLobby;
	public CloudRegionCode PreferredRegion;
	public HostingOption HostType;
	public string ServerAddress;
}
